// Stand-in for Xamarin.Essentials' Permissions and PermissionStatus: the user's answers are
// StandIn.LocationWhenInUse and StandIn.ContactsRead; a request answers the same as a check.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => new T().CheckStatusAsync();

        /// <summary>
        /// No dialog opens here and nothing checks the manifest; Xamarin.Essentials throws
        /// PermissionException for a permission the manifest does not declare.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => new T().RequestAsync();

        public abstract class BasePermission
        {
            protected abstract PermissionStatus Status { get; }

            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status);

            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(Status);
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override PermissionStatus Status => StandIn.LocationWhenInUse;
        }

        public class ContactsRead : BasePermission
        {
            protected override PermissionStatus Status => StandIn.ContactsRead;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }
}
