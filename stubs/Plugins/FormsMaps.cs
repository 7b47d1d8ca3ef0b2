// Stand-in for the shared part of Xamarin.Forms.Maps, not the real package: only Position, which the
// Android head's SettingsManager returns.
namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = System.Math.Min(System.Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}
