// Stands in for the Gainsight PX SDK's client settings (GainsightPX.Config and its Builder).
using System;

namespace GainsightPX
{
    public sealed class Config
    {
        public enum PXHost
        {
            US,
            EU
        }

        private Config(Builder builder)
        {
            Enabled = builder.Enabled;
            DataCenter = builder.DataCenter;
            SessionTimeout = builder.SessionTimeout;
            DurableQueueDirectoryName = builder.DurableQueueDirectoryName;
            QueueLimit = builder.QueueLimit;
            EngagementsEnabled = builder.EngagementsEnabled;
            LogLevel = builder.LogLevel;
        }

        internal bool Enabled { get; }
        internal PXHost DataCenter { get; }
        internal TimeSpan SessionTimeout { get; }
        internal string DurableQueueDirectoryName { get; }
        internal int QueueLimit { get; }
        internal bool EngagementsEnabled { get; }
        internal Logger.Level LogLevel { get; }

        public sealed class Builder
        {
            public bool Enabled { get; set; }
            public PXHost DataCenter { get; set; }
            public TimeSpan SessionTimeout { get; set; }
            public string DurableQueueDirectoryName { get; set; }
            public int QueueLimit { get; set; }
            public bool EngagementsEnabled { get; set; }
            public Logger.Level LogLevel { get; set; }

            public Config Build()
            {
                return new Config(this);
            }
        }
    }
}
