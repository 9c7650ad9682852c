/*
 * Exception that carries only a message.
 */
using System;

namespace Quest.MaintenancePlan.PL.Core
{
    public class CoreBindingListException : Exception
	{
        public CoreBindingListException(String message) : base(message) { }
    }
}
