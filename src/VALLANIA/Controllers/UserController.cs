/*
 * Handles account and social actions for a logged-in user, handing all storage except one image
 * lookup to the injected IUserDB. MainPage is the login point: a verified name and password put
 * the user name into Session["login"], and later actions read that key to know who is acting. Page
 * actions pass their data to views through ViewBag.x, while the JSON actions answer client-side
 * checks with true or false. Page requests without a session login are sent back to /Home/Index.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using VALLANIA.Models;
using System.Data.Entity;
using System.IO;
using System.Net;
namespace VALLANIA.Controllers
{
    public class UserController : Controller
    {
        /// <summary>
        /// Supplied by Ninject through the constructor; in this application it is a UserDB.
        /// </summary>
        private IUserDB iudb;
        public UserController(IUserDB u)
        {
            iudb = u;
        }
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Signup(User u)
        {
            // Saves only when the model binds, passes validation and the user name is not already
            // taken; ViewBag.x tells the view which way it went.
            if (u != null && ModelState.IsValid && !iudb.CheckUserName(u.UserName))
            {
                iudb.Save(u);
                ViewBag.x = true;
            }
            else
            {
                ViewBag.x = false;
            }

            return View();
        }
        public ActionResult MainPage()
        {
            // An existing session skips the credential check and just reloads the friend list.
            if (Session["login"] != null)
            {
                ViewBag.x = iudb.GetFriends(Session["login"].ToString());
                return View();
            }
            else
            {
                // Request[] reads the values from the query string or the form, so a login form
                // posting UserName and Password lands here.
                string uName = Request["UserName"];
                string uPassword = Request["Password"];
                if (iudb.Varify(uName, uPassword))
                {
                    Session["login"] = uName;
                    ViewBag.x = iudb.GetFriends(uName);
                    return View();
                }
                return Redirect("/Home/Index");
            }
        }
        public ActionResult FindFriends()
        {
            if (Session["login"] != null)
            {
                return View();
            }
            else
            {
                return Redirect("/Home/Index");
            }
        }
        public ActionResult GetImage()
        {
            string user = Session["login"].ToString();
            string picture = iudb.GetImage(user);
            // A user with no ProfilePicture set gets a 404 instead of a file result.
            if (picture == null)
            {
                return HttpNotFound();
            }
            return File(picture, "image/jpg");
        }
        public ActionResult Profile()
        {
            if (Session["login"] != null)
            {

                ViewBag.x = iudb.Find(Session["login"].ToString());
                return View();
            }
            else
            {
                return Redirect("/Home/Index");

            }
        }
        public ActionResult Logout()
        {
            Session.Clear();
            return Redirect("/Home/Index");
        }
        /// <summary>
        /// True means the name already exists, so a client-side check should reject it.
        /// </summary>
        public JsonResult CheckUserName(string UName)
        {
            if (iudb.CheckUserName(UName))
            {
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            return Json(false, JsonRequestBehavior.AllowGet);
        }
        public JsonResult CheckEmail(string Email)
        {
            if (iudb.CheckUserEmail(Email))
            {
                return Json(true, JsonRequestBehavior.AllowGet);

            }
            return Json(false, JsonRequestBehavior.AllowGet);

        }
        /// <summary>
        /// The link goes one way: it records fName as a friend of the logged-in user only, and
        /// false means that pair already exists.
        /// </summary>
        public JsonResult AddFriend(string fName)
        {
            string userName = Session["login"].ToString();
            Friend f = new Friend();
            f.friendName = fName;
            f.UserName = userName;
            if (iudb.AddFriend(f))
            {
                return Json(true, JsonRequestBehavior.AllowGet);

            }
            return Json(false, JsonRequestBehavior.AllowGet);
        }
        public JsonResult SearchFriends(string uName)
        {
            try
            {
                // A missing search term returns false instead of a list, and any failure in the
                // lookup is also reported as false.
                if (uName != null)
                {
                    return Json(iudb.Friends(Session["login"].ToString(), uName), JsonRequestBehavior.AllowGet);
                }
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }
        public ActionResult Upload()
        {

            var postedFile = Request.Files[0];
            string uName = Session["login"].ToString();
            // GetFileName strips any directory part, so a name with a path separator, such as
            // "a/b", fails the comparison and is rejected before it can steer the save location.
            if (Path.GetFileName(uName) != uName)
            {
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            // Each user gets one file named after them, so a new upload replaces the previous one
            // on disk.
            var filePath = Path.Combine(Server.MapPath("~/Images/"), uName + ".jpg");

            // The stored value is a relative path to that file, not the image bytes.
            string path = "../Images/" + uName + ".jpg";
            postedFile.SaveAs(filePath);
            User u = iudb.SetProfilePicture(uName, path);
            ViewBag.x = u;
            return View("Profile");
        }
        public ActionResult GetFImage(string uName)
        {
            // Reads the entity directly instead of through iudb, and disposes the context before
            // the result is used.
            DatabaseEntities1 d = new DatabaseEntities1();
            User f = d.Users.Find(uName);
            d.Dispose();
            if (f == null || f.ProfilePicture == null)
            {
                return HttpNotFound();
            }
            return File(f.ProfilePicture, "image/jpg");

        }

        public ActionResult ChatBox()
        {

            return View();
        }

        [HttpPost]
        public ActionResult ChangePassword(changePassword cp)
        {
            string uName = Session["login"].ToString();
            bool v = iudb.Varify(uName, cp.OldPassword);
            if (v)
            {
                iudb.ChangePassword(uName, cp.NewPassword);
            }
            // The verification result is the view model, so the view can show whether the change
            // happened.
            return View(v);
        }
        public ActionResult ResetPassword()
        {
            string password = Request["Password"];
            string uName = Request["UNameEmail"];
            // UNameEmail may hold either a user name or an email; UserDB.ResetPassword tries both.
            bool v = iudb.ResetPassword(uName, password);
            return View(v);
        }

    }
    /// <summary>
    /// Exposes five private fields under different property names; for example, FName reads and
    /// writes FirstName.
    /// </summary>
    public class Users
    {
        [Required]
        private string FirstName;

        [Required(ErrorMessage = "This must be a University Name")]
        private string LastName;
        [Required]
        private string UserName;
        [Required]
        private string Email;
        [Required]
        private string Password;
        public string FName
        {
            get
            {
                return FirstName;
            }
            set
            {
                FirstName = value;
            }
        }
        public string LName
        {
            get
            {
                return LastName;
            }
            set
            {
                LastName = value;
            }
        }
        public string password
        {
            get
            {
                return Password;
            }
            set
            {
                Password = value;
            }
        }
        public string UName
        {
            get
            {
                return UserName;
            }
            set
            {
                UserName = value;
            }
        }
        public string EMail
        {
            get
            {
                return Email;
            }
            set
            {
                Email = value;
            }
        }

    }
}
