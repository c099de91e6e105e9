// Stand-in for the Owin package, which NuGet does not serve here: the IAppBuilder that SignalR.Core and Microsoft.Owin call.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
        IAppBuilder Use(object middleware, params object[] args);
        object Build(Type returnType);
        IAppBuilder New();
    }
}
