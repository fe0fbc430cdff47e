/*
 * An exception type that adds nothing beyond a message to the base Exception.
 */
using System;

namespace MelriTia.ServiceMonitor
{
    public class ServiceKillException : Exception
    {
        public ServiceKillException(string message) : base(message)
        {
        }
    }
}
