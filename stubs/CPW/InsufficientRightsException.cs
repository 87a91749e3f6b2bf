// Stands in for the КриптоВеб client library (CPW): the fault the КриптоВеб server raises when the
// signed-in user may not do what was asked. Over SOAP it reaches the client inside a SoapException
// whose message names this type.
using System;

namespace CPW
{
    public class InsufficientRightsException : Exception
    {
        public InsufficientRightsException(string message)
            : base(message)
        {
        }
    }
}
