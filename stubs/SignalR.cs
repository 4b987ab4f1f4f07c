// Stand-in for the Microsoft.AspNet.SignalR 2.x server, which NuGet does not serve here. It holds
// only the members trinetra_HUB calls and works in process, with no network transport: the host
// gives each hub the calling connection's id in Context; it keeps which connection ids are in
// which group, and delivers every client call made through Clients.Client(id) or
// Clients.Group(name) to each addressed connection, where the host reads it with
// Received(connectionId).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; private set; }
    }

    /// <summary>The connection that made the current hub call.</summary>
    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public Hubs.HubCallerContext Context { get; set; }

        public HubConnectionContext Clients { get; set; }

        public GroupManager Groups { get; set; }
    }

    public static class GlobalHost
    {
        public static readonly ConnectionManager ConnectionManager = new ConnectionManager();
    }

    public class ConnectionManager
    {
        private readonly Dictionary<Type, HubContext> contexts = new Dictionary<Type, HubContext>();

        public HubContext GetHubContext<T>() where T : Hub
        {
            lock (contexts)
            {
                HubContext context;
                if (!contexts.TryGetValue(typeof(T), out context))
                {
                    context = new HubContext();
                    contexts.Add(typeof(T), context);
                }
                return context;
            }
        }
    }

    /// <summary>One hub's connections: its groups and what each connection received.</summary>
    public class HubContext
    {
        public HubContext()
        {
            Groups = new GroupManager();
            Clients = new HubConnectionContext(Groups);
        }

        public HubConnectionContext Clients { get; private set; }

        public GroupManager Groups { get; private set; }
    }

    public class GroupManager
    {
        private readonly Dictionary<string, HashSet<string>> members = new Dictionary<string, HashSet<string>>();

        public Task Add(string connectionId, string groupName)
        {
            lock (members)
            {
                HashSet<string> group;
                if (!members.TryGetValue(groupName, out group))
                {
                    group = new HashSet<string>();
                    members.Add(groupName, group);
                }
                group.Add(connectionId);
            }
            return Task.FromResult(0);
        }

        public Task Remove(string connectionId, string groupName)
        {
            lock (members)
            {
                HashSet<string> group;
                if (members.TryGetValue(groupName, out group))
                {
                    group.Remove(connectionId);
                }
            }
            return Task.FromResult(0);
        }

        internal string[] ConnectionsOf(string groupName)
        {
            lock (members)
            {
                HashSet<string> group;
                return members.TryGetValue(groupName, out group) ? group.ToArray() : new string[0];
            }
        }
    }

    public class HubConnectionContext
    {
        private readonly GroupManager groups;
        private readonly Dictionary<string, List<string>> received = new Dictionary<string, List<string>>();

        public HubConnectionContext(GroupManager groups)
        {
            this.groups = groups;
        }

        public dynamic Client(string connectionId)
        {
            return new ClientProxy(this, () => new[] { connectionId });
        }

        public dynamic Group(string groupName)
        {
            return new ClientProxy(this, () => groups.ConnectionsOf(groupName));
        }

        /// <summary>The calls delivered to one connection, each as "method(arg, ...)".</summary>
        public IList<string> Received(string connectionId)
        {
            lock (received)
            {
                List<string> calls;
                return received.TryGetValue(connectionId, out calls) ? calls.ToArray() : new string[0];
            }
        }

        private void Deliver(string connectionId, string call)
        {
            lock (received)
            {
                List<string> calls;
                if (!received.TryGetValue(connectionId, out calls))
                {
                    calls = new List<string>();
                    received.Add(connectionId, calls);
                }
                calls.Add(call);
            }
        }

        private class ClientProxy : DynamicObject
        {
            private readonly HubConnectionContext context;
            private readonly Func<string[]> connections;

            public ClientProxy(HubConnectionContext context, Func<string[]> connections)
            {
                this.context = context;
                this.connections = connections;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                string call = binder.Name + "(" + string.Join(", ", args) + ")";
                foreach (string connectionId in connections())
                {
                    context.Deliver(connectionId, call);
                }
                result = Task.FromResult(0);
                return true;
            }
        }
    }
}
