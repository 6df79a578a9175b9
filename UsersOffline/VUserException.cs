/*
 * Exception subclass adding nothing beyond Exception's empty and message constructors.
 */
namespace UsersOffline
{
    using Moodle;
    using System;

    public class VUserException : Exception
    {
        public VUserException() : base()
        {

        }
        public VUserException(string message):base(message)
        {
        }
    }
}
