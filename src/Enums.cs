/*
 * Declares the integer codes that the frame parsers compare against type, event, status and sensor
 * bytes. Where the numbering has gaps, each value is set explicitly. Elsewhere only the first
 * member is given and the rest count up by one.
 */
namespace TP_DCL_Application
{
    /// <summary>
    /// Command types of the "%" (Send All Speed Band) message, read from its type byte.
    /// </summary>
    public enum MSGIN_ENUMS
    {
        /// <summary>
        /// Values 4, 5, 17 and 19 to 22 have no member, so casting such a type byte gives an
        /// unnamed enum value.
        /// </summary>
        ENABLE_COMMAND = 1,
        IBUTTON = 2,
        FINGER_COMMAND = 3,
        DIAG_DTC_CODES = 6,
        ODOMETER_FUEL_CONTROL = 7,
        GEO_SPEED_ALERT = 8,
        GEO_SPEED_VIOLATION = 9,
        GEOZONE_OP = 10,
        CAMERA_SETTINGS = 11,
        GEOZONE_POS = 12,
        GEOZONE_REP_INT = 13,
        GEOZONE_SPEED_THRESH = 14,
        GEOZONE_HELP = 15,
        GPS_CMD_RESPONSE_INVALID = 16,
        GPRS_GPS_COMMAND = 18,
        FLASH_MEMORY_CONTROL = 23,
        ENGINE_PARAMETERS = 24,
        PERIODIC_DTC_CODES = 25,
        TRIP_META_DATA = 26,
        ROUTE_COORDINATES = 27,
        GEOZONE_TIME_LIMIT = 28,
        SEND_ADVANCED_GEOZONE_IDS = 29,
        SEND_SEATBELT_PARAMS = 30,
        SEND_BUZZER_ALERT_PARAMS = 31,
        SEND_DIAG_PARAM = 32,
        SEND_DRIVER_IDS = 33,
        SEND_ROUTE_ALERT = 34,
        SEND_INVALID_FIX = 35,
        SEND_CAMERASETTINGS_LIVE_TRACK = 36,
        SEND_EXTENDED_REPORT_INTERVAL = 37
    }

    /// <summary>Trip event codes of the keypad message ('d').</summary>
    public enum EnumKeypad
    {
        /// <summary>
        /// Counts up from 1, so TripEventStopOfTrip is 6, TripEventUnAuthTrip is 14 and
        /// TripEventForFutureUse6 is 21.
        /// </summary>
        TripEventStartofTrip = 1,
        TripEventReachTheScene,
        TripEventStartFromScene,
        TripEventStarFormHospital,
        TripEventReachHospital,
        TripEventStopOfTrip,
        TripEventRefueling,
        TripEventDemo,
        TripEventAccident,
        TripEventMaintenance,
        TripEventBreakdown,
        TripEventMakshootarrive,
        TripEventManualEmergency,
        TripEventUnAuthTrip,
        TripEventForFutureUse,
        TripEventForFutureUse1,
        TripEventForFutureUse2,
        TripEventForFutureUse3,
        TripEventForFutureUse4,
        TripEventForFutureUse5,
        TripEventForFutureUse6
    }

    /// <summary>Device status of the 'Z' message (a 3-bit value).</summary>
    public enum EnumStatus
    {
        /// <summary>
        /// A 3-bit field holds 0 to 7; values 5, 6 and 7 have no name here and cast to unnamed
        /// values.
        /// </summary>
        Sleep = 0,
        Ok = 1,
        Operatinal = 2,
        Operatinal2 = 3,
        WakeUp = 4
    }

    /// <summary>GPS antenna state of the 'P' message (a 3-bit value).</summary>
    public enum EnumGpsAnt
    {
        /// <summary>
        /// As with EnumStatus, values 5 to 7 of the 3-bit range are unnamed.
        /// </summary>
        Ok = 0,
        Open = 1,
        Short = 2,
        Unknown = 3,
        Reserved = 4
    }

    /// <summary>Sensor numbers of the alarm message ('L').</summary>
    public enum EnumLowSpeed
    {
        /// <summary>
        /// Runs 1 to 14, so TempSensor1ProbeDisconnected is 12 and Tamper is 14.
        /// </summary>
        TempSensor4ProbeDisconnected = 1,
        TempSensor3ProbeDisconnected,
        GpsExitForced,
        GpsIdling,
        ThermoDrop,
        ThermoRise,
        TransGeozon,
        ImmobilizerActive,
        FingerPrintDisconnected,
        FrontDoor,
        FuelDrain,
        TempSensor1ProbeDisconnected,
        TempSensor2ProbeDisconnected,
        Tamper
    }

    /// <summary>Sensor numbers of the non-alarm message ('l').</summary>
    public enum EnumAppExceptions
    {
        /// <summary>
        /// Runs 1 to 18: Mdt is 10, Ibutton is 12 and FuelFull is 18.
        /// </summary>
        IbuttonNoPunch = 1,
        CardReaderNoPunch,
        CameraBus,
        CameraMemoryFull,
        CameraDisconnected,
        Immoblizer,
        Obd,
        Debug,
        Speedband,
        Mdt,
        Shutdown,
        Ibutton,
        FuelFill,
        FuelLow,
        FMDisconnected,
        FPDisconnected,
        FuelDroneDetected,
        FuelFull
    }

    public enum EnumStandardMessage
    {
        /// <summary>
        /// The only member, so any value other than 8 cast to this type is unnamed.
        /// </summary>
        Immobilizer = 8
    }
}
