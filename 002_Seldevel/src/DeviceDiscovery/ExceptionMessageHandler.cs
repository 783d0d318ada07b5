using System;

namespace DeviceDiscovery
{
    public delegate void ExceptionMessageHandler(Exception exception, string message);
}
