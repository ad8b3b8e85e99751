using System;
using System.Reflection;
using Xunit;

namespace ValvaRo.Tests
{
    // Tests that start these shared controllers (the add-in's start too) belong in this collection,
    // so that none runs while another reads the counts.
    [Collection("Startup chain")]
    public class StartupChainTests
    {
        private static int Count(Type controller, string field)
        {
            return (int)controller.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static int[] Counts()
        {
            return new[]
            {
                Count(typeof(Pellenex.ValvaRo.CacheFiler.StartupController), "references"),
                Count(typeof(Pellenex.ValvaRo.Attachment.StartupController), "references"),
                Count(typeof(Cyredor.DmLib.Clr.StartupController), "references"),
                Count(typeof(Cyredor.Search.Mm.StartupController), "m_References"),
            };
        }

        [Fact]
        public void FilingUiStartsItsControllersOnceAndStopsThemWithTheLastInstance()
        {
            int[] before = Counts();
            var first = new Pellenex.ValvaRo.FilingUI.StartUpController("ValvaRo", typeof(StartupChainTests).Assembly);
            // CacheFiler, Attachment (under CacheFiler), DmLib (FilingUI's and CacheFiler's), Search.Mm.
            int[] started = { before[0] + 1, before[1] + 1, before[2] + 2, before[3] + 1 };
            Assert.Equal(started, Counts());

            var second = new Pellenex.ValvaRo.FilingUI.StartUpController("ValvaRo", typeof(StartupChainTests).Assembly);
            Assert.Equal(started, Counts());
            second.Dispose();
            second.Dispose();
            Assert.Equal(started, Counts());

            first.Dispose();
            Assert.Equal(before, Counts());
        }

        [Fact]
        public void TerminatingMapiOnAThreadThatNeverInitialisedItIsOnlyReported()
        {
            string raised = "";
            EventHandler<EventArgs> terminating = (s, e) => raised += "terminating ";
            EventHandler<EventArgs> terminated = (s, e) => raised += "terminated ";
            EventHandler<EventArgs> unnecessary = (s, e) => raised += "unnecessary ";
            EventHandler<EventArgs> leak = (s, e) => raised += "leak ";
            Cyredor.Search.Mm.StartupController.TerminatingMapi += terminating;
            Cyredor.Search.Mm.StartupController.TerminatedMapi += terminated;
            Cyredor.Search.Mm.StartupController.UnnecessaryMapiTermination += unnecessary;
            Cyredor.Search.Mm.StartupController.MapiInitialisationLeak += leak;
            try
            {
                using (new Cyredor.Search.Mm.StartupController())
                {
                    // This thread never initialised MAPI, so termination is reported as unnecessary.
                    Cyredor.Search.Mm.StartupController.TerminateMapi();
                }
                Assert.Equal("terminating unnecessary ", raised);
            }
            finally
            {
                Cyredor.Search.Mm.StartupController.TerminatingMapi -= terminating;
                Cyredor.Search.Mm.StartupController.TerminatedMapi -= terminated;
                Cyredor.Search.Mm.StartupController.UnnecessaryMapiTermination -= unnecessary;
                Cyredor.Search.Mm.StartupController.MapiInitialisationLeak -= leak;
            }
        }
    }
}
