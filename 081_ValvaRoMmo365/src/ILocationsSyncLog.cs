/*
 * Logging contract for location sync: error messages with an optional exception, and info
 * messages.
 */
using System;

namespace ValvaRo.Mmo365
{
    public interface ILocationsSyncLog
    {
        void Error(string message, Exception ex = null);

        void Info(string message);
    }
}
