/*
 * Marker attributes with no data: ServiceContract for interfaces, ServiceMethod for methods and
 * events.
 */
using System;

namespace Remoting
{
    [AttributeUsage(AttributeTargets.Interface)]
    public class ServiceContract : Attribute
    {
        
    }

    [AttributeUsage(AttributeTargets.Event | AttributeTargets.Method)]
    public class ServiceMethod : Attribute
    {
        
    }
}
