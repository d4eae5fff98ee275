/*
 * Application exception with plain and wrapping constructors; SaveLogError hands the message plus
 * the exception's text (type, message and stack trace) to GARRERIAMain.WriteLine, using the
 * LogFile app setting as path.
 */
using System;
using System.Configuration;

namespace GARRERIA.Base.Systems
{
    public class GARRERIAException : Exception
    {
        public GARRERIAException(string message) : base(message)
        {
        }

        public GARRERIAException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public static void SaveLogError(string message, Exception ex)
        {
            GARRERIAMain.WriteLine(ConfigurationManager.AppSettings["LogFile"], message + ex);
        }
    }
}
