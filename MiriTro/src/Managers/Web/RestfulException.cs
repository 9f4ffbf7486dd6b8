/*
 * An exception that carries a fault string and a JSON detail object alongside its message, both
 * settable after construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace MiriTro.Managers.Web
{
    public class RestfulException : Exception
    {

        public RestfulException(string fault, string message, JObject detail) : base(message)
        {
            Fault = fault;
            Detail = detail;
        }

        public String Fault { get; set; }
        public JObject Detail { get; set; }

    }
}
