/*
 * Implements IUserDB over the Entity Framework context DatabaseEntities1, opening a fresh context
 * for each call and disposing it before returning, so no entity stays tracked between calls. Users
 * are looked up by primary key with Find, or by UserName or EMail through LINQ queries. Friend
 * links live in a separate Friends set as UserName and friendName pairs. Several methods turn the
 * exception that First throws when nothing matches into a false result instead of letting it
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace VALLANIA.Models
{
    public class UserDB:IUserDB
    {
        public void Save(User u)
        {
            // The using block disposes the context even when SaveChanges throws.
            using (var d = new DatabaseEntities1())
            {
                d.Users.Add(u);
                d.SaveChanges();
            }
        }
        public bool Varify(String uName, String uPassword)
        {
            DatabaseEntities1 d=new DatabaseEntities1();
            try
            {
                // First throws when no user has both values, and the catch turns that into false;
                // any match returns true.
                d.Users.First(x => x.UserName.Equals(uName) && x.Password.Equals(uPassword));
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            finally {
                d.Dispose();
            
            }
        }
        public User Find(String uName)
        {
            using (var d = new DatabaseEntities1())
            {
                return d.Users.Find(uName);
            }
        }
        public bool CheckUserName(string uName)
        {
            DatabaseEntities1 d=new DatabaseEntities1();
            try
            {
                d.Users.Find(uName);
                var u = (from x in d.Users
                         where x.UserName.Equals(uName)
                         select x);

                // Returns on the first row the query yields, so the result is true when at least
                // one user has this name and false when none does.
                foreach (var x in u)
                {
                    if (x != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            finally{
                d.Dispose();
            }

            
        }
        public bool CheckUserEmail(string uEmail)
        {
            DatabaseEntities1 d=new DatabaseEntities1();
            try
            {
                d.Users.Find(uEmail);
                List<User> u = (from x in d.Users
                                where x.EMail.Equals(uEmail)
                                select x).ToList();
                foreach (var x in u)
                {
                    if (x != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            finally
            {
                d.Dispose();
            }
            
        }
        public User SetProfilePicture(string uName, string picture)
        {
            using (var d = new DatabaseEntities1())
            {
                // The entity stays tracked until SaveChanges, so setting the property is enough to
                // store the new path.
                var u = d.Users.Find(uName);
                u.ProfilePicture = picture;
                d.SaveChanges();
                return u;
            }
        }
        public List<User> Friends(string uName, string fName)
        {
            DatabaseEntities1 d = new DatabaseEntities1();
            try
            {
                // Substring search on user names that leaves out the searcher; for example, fName
                // "an" with uName "ann" returns "dan" and "jane" but not "ann".
                return (from x in d.Users
                        where x.UserName.Contains(fName) && !x.UserName.Equals(uName)
                        select x).ToList();
            }
            finally
            {
               d.Dispose();
            }
            
        }
        public void ChangePassword(string uName, string uPassword)
        {
            using (var d = new DatabaseEntities1())
            {
                User u = d.Users.Find(uName);
                u.Password = uPassword;
                d.SaveChanges();
            }
        }
        public string GetImage(string uName)
        {
            using (var d = new DatabaseEntities1())
            {
                var u = d.Users.Find(uName);
                return u.ProfilePicture;
            }
        }
        public bool AddFriend(Friend f)
        {
            DatabaseEntities1 d=new DatabaseEntities1();
            try
            {
                // An existing pair lets First succeed, and the method returns false. With no pair
                // First throws, and the catch inserts the link and returns true, so a repeated
                // pair is not added again.
                d.Friends.First(x => x.UserName.Equals(f.UserName) && x.friendName.Equals(f.friendName));
                return false;
            }
            catch
            {
                d.Friends.Add(f);
                d.SaveChanges();
                return true;
            }
            finally
            {
                d.Dispose();
            }
        }
        public List<User> GetFriends(string uName)
        {
            DatabaseEntities1 d = new DatabaseEntities1();
            try
            {
                // Loads this user's friend links first, then resolves each friendName to a User by
                // key.
                List<Friend> f = (from x in d.Friends
                                  where x.UserName.Equals(uName)
                                  select x).ToList();
                List<User> u = new List<User>();
                foreach (var x in f)
                {
                    u.Add(d.Users.Find(x.friendName));

                }
                return u;

            }
            finally
            {
                d.Dispose();
            }

        }
        public bool ResetPassword(string uName, string password)
        {
            DatabaseEntities1 d = new DatabaseEntities1();
            try
            {

                // The input is first treated as a primary key; if no user matches, it is compared
                // against EMail instead.
                User u = d.Users.Find(uName);
                // A missing email makes First throw, and that or a failed save is caught and
                // reported as false.
                try
                {
                    if (u == null)
                    {
                        u = d.Users.First(x => x.EMail.Equals(uName));
                        u.Password = password;
                        d.SaveChanges();
                        return true;
                    }
                    u.Password = password;
                    d.SaveChanges();
                    return true;
                }
                catch { return false; }


            }
            finally { d.Dispose(); }


        }

    }
    
   
}
