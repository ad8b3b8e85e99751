/*
 * Exception whose message is fixed as 'Api is throttled' and carries no other data.
 */
using System;

namespace ValvaRo.Procore
{
    public class ThrottledException : Exception
    {
        public ThrottledException() : base("Api is throttled")
        {

        }
    }
}
