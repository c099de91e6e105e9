/*
 * Serves the default Index view, which the login and logout redirects target.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace VALLANIA.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
