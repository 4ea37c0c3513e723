/*
 * Mutable latitude and longitude pair stored as public double fields, with no range checks.
 */
namespace QUALAREN {
    public struct GeoCoordinates {
        public double latitude;
        public double longitude;

        public GeoCoordinates(double latitude, double longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
        }
    }
}
