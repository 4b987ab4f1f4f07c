using System;
using System.Web;
using System.Data;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.ServiceModel.MsmqIntegration;
using System.Messaging;

namespace TP_DCL_Application
{
    public static class CommandList
    {
        public static DataTable messagesSent;
        #region get_distance
        /// <summary>
        /// Flat-earth approximation: 69.1 miles per degree, longitude scaled by cos(lat) with 57.3
        /// standing in for degrees per radian, result times 5280 feet. The float casts cut
        /// precision.
        /// </summary>
        public static double Calculate_Distance_in_foot(double lat1, double lon1, double lat2, double lon2)
        {
            double cos = Math.Cos(lat1 / 57.3);
            double latMiles = (float)(69.1 * (lat2 - lat1));
            double lonMiles = (float)(69.1 * (lon2 - lon1));

            return Math.Sqrt(latMiles * latMiles + lonMiles * cos * (lonMiles * cos)) * 5280;
        }
        #endregion

        /// <summary>
        /// Spherical law of cosines. Each degree of arc is 60 nautical miles, times 1.1515 to give
        /// statute miles. Identical points can drift past 1 through rounding, so the cosine is held
        /// at 1 at most before Acos.
        /// </summary>
        public static double DistanceTo(double lat1, double lon1, double lat2, double lon2, char unit = 'K')
        {
            double rlat1 = Math.PI * lat1 / 180;
            double rlat2 = Math.PI * lat2 / 180;
            double theta = lon1 - lon2;
            double rtheta = Math.PI * theta / 180;
            double dist =
                Math.Sin(rlat1) * Math.Sin(rlat2) + Math.Cos(rlat1) *
                Math.Cos(rlat2) * Math.Cos(rtheta);
            dist = Math.Acos(Math.Min(dist, 1));
            dist = dist * 180 / Math.PI;
            dist = dist * 60 * 1.1515;

            switch (unit)
            {
                case 'K': //Kilometers -> default
                    return dist * 1.609344;
                case 'N': //Nautical Miles 
                    return dist * 0.8684;
                case 'M': //Miles
                    return dist;
            }

            // An unknown unit letter falls through and returns statute miles.
            return dist;
        }

    }
}
