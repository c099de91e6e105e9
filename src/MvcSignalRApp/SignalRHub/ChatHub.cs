/*
 * SignalR hub that relays each sent name and message to every connected client's
 * addNewMessageToPage.
 */
using System.Web.Http;
using Microsoft.AspNet.SignalR;

namespace MvcSignalRApp.SignalRHub
{
    public class ChatHub : Hub
    {
        public void Send(string name, string message)
        {
            Clients.All.addNewMessageToPage(name, message);
        }
    }
}
