/*
 * Storage contract that UserController depends on and that Ninject binds to UserDB. It covers
 * account creation, login checks, lookups, profile picture paths, password changes and resets, and
 * one-way friend links.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace VALLANIA.Models
{
    public interface IUserDB
    {
        void Save(User u);
        bool Varify(String uName, String uPassword);

        User Find(String uName);
        bool CheckUserName(string uName);
        bool CheckUserEmail(string uEmail);
        User SetProfilePicture(string uName, string picture);
        List<User> Friends(string uName, string fName);
        void ChangePassword(string uName, string uPassword);
        string GetImage(string uName);
        bool AddFriend(Friend f);
        List<User> GetFriends(string uName);
        bool ResetPassword(string uName, string password);
    }
}
