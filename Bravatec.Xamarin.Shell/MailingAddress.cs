/*
 * Holds a mailing address record as plain settable properties: an integer id, a text description
 * and an integer status.
 */
namespace Bravatec.Xamarin.Shell
{
    internal class MailingAddress
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public int Status { get; set; }
    }
}
