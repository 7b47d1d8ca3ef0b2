namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A position (job role) used at an account.
    /// </summary>
    public class Position
    {
        public int PositionId { get; set; }
        public string Description { get; set; }
    }
}
