/*
 * Form model for ChangePassword: the old password, the new password and its repeat.
 */
using System.Web;

namespace VALLANIA.Models
{
    public class changePassword
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ReNewPassword { get; set; }
    }
}
