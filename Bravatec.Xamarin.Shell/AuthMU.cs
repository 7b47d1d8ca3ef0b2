/*
 * Holds a multi-user's id and name; the id is sent as Amend_Id and CreateId.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AuthMU
    {
        public int MultiUserId;
        public string Firstname;
        public string Surname;
    }
}
