/*
 * Holds one latitude and longitude pair as settable double values.
 */
namespace TP_DCL_Application
{
    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public Location()
        {
        }
    }
}
