/*
 * Checks licensing from start to finish. Committing the installer must write a 30-day trial
 * licence and start the program named by its run parameter. Created trial keys must fail
 * validation once expired or altered, and permanent licences must require the admin password. The
 * update check must ask a local server reached through the default proxy. All tests share one
 * licence manager field. The install test starts from a prepared environment with no licence, so
 * its first commit is the one that creates it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;
using Obnorio.Business;
using Obnorio.Licensing;
using Obnorio.StandIn;
using Obnorio.UI;
using Xunit;

namespace Obnorio.Tests
{
    /// <summary>
    /// The trial licence as the installer makes it, the licence checks, and the update check.
    /// </summary>
    public class LicensingTests
    {
        private readonly ObnorioLicenseManager m_manager = new ObnorioLicenseManager();

        /// <summary>
        /// Drives the installer through Install and then Commit on the same saved-state table, with
        /// the program path passed as the context's run parameter; the install test calls it twice
        /// to see that a second commit keeps the first licence.
        /// </summary>
        private static void CommitInstall(string run)
        {
            RunAtEndOfInstall installer = new RunAtEndOfInstall();
            installer.Context = new InstallContext();
            installer.Context.Parameters["run"] = run;
            Hashtable savedState = new Hashtable();
            installer.Install(savedState);
            installer.Commit(savedState);
        }

        [Fact]
        public void InstallCommitCreatesATrialLicenceOnceAndStartsTheProgram()
        {
            TestEnvironment.Prepare(trialLicence: false);
            Assert.False(m_manager.LicenseExists());

            // The program to start: a script that leaves a file behind.
            string run = Path.Combine(TestEnvironment.Root, "run.sh"), started = Path.Combine(TestEnvironment.Root, "started");
            // The script creates the marker file when run, and chmod makes it executable so it can
            // be started as a program.
            File.WriteAllText(run, "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x '" + run + "'").WaitForExit();

            CommitInstall(run);
            ObnorioLicense licence = m_manager.LoadLicense();
            Assert.True(licence.IsValid);
            Assert.False(licence.IsPermanent);
            // A trial created today must expire 30 days on, compared by date only so the time of
            // day at creation does not matter.
            Assert.Equal(DateTime.Today.AddDays(30), licence.ExpireDate.Date);
            // Up to 15 seconds are allowed for the started script to leave its marker.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(started), 15000));

            // A second commit, naming a program that does not exist, must leave the first trial
            // licence in place, compared by key.
            CommitInstall(Path.Combine(TestEnvironment.Root, "none.exe"));
            Assert.Equal(licence.Key, m_manager.LoadLicense().Key);
        }

        [Fact]
        public void ExpiredOrAlteredTrialKeysAreInvalid()
        {
            DateTime now = DateTime.Now;

            // Installed 40 days ago and expired 10 days ago: the licence is invalid, and the
            // manager refuses to save it.
            ObnorioLicense expired = m_manager.CreateLicense(now.AddDays(-40), now.AddDays(-10));
            Assert.False(expired.IsValid);
            Assert.Throws<InvalidOperationException>(() => m_manager.Save(expired));

            ObnorioLicense trial = m_manager.CreateLicense(now, now.AddDays(30));
            // The same key with expiry moved 30 days later, or with the key uppercased, must fail,
            // so the key is bound to the dates and compared case by case; the untouched triple
            // still validates.
            Assert.False(new ObnorioLicense(trial.InstallDate, trial.ExpireDate.AddDays(30), trial.Key).IsValid);
            Assert.False(new ObnorioLicense(trial.InstallDate, trial.ExpireDate, trial.Key.ToUpper()).IsValid);
            Assert.True(new ObnorioLicense(trial.InstallDate, trial.ExpireDate, trial.Key).IsValid);
        }

        [Fact]
        public void PermanentLicencesNeedTheAdminPassword()
        {
            // A wrong admin password throws SecurityException, and a permanent licence built
            // around a key the manager did not issue is invalid.
            Assert.Throws<SecurityException>(() => m_manager.CreateLicense("admin", "wrong", "Ann", "ann@example.org"));
            Assert.False(new ObnorioLicense("Ann", "ann@example.org", "made-up", DateTime.Now).IsValid);
        }

        [Fact]
        public void UpdateCheckAsksTheUpdateServer()
        {
            ObnorioLicense licence = m_manager.CreateLicense(DateTime.Now, DateTime.Now.AddDays(30));
            UpdateUtility updates = new UpdateUtility();
            // The default proxy is process-wide, so it is kept here and restored in finally, and
            // later tests do not go through the server.
            IWebProxy proxy = WebRequest.DefaultWebProxy;

            try
            {
                using (UpdateServer server = new UpdateServer(new Version(2, 1), 0))
                {
                    // Routing the default proxy at the local server sends the update request
                    // there.
                    WebRequest.DefaultWebProxy = new WebProxy(server.Address);

                    // With the server reporting 2.1: 2.0.5 is older, so an update is offered; an
                    // equal version gets none; and with no licence the check answers false.
                    Assert.True(updates.IsUpdateAvailable(licence, "2.0.5"));
                    Assert.False(updates.IsUpdateAvailable(licence, "2.1"));
                    Assert.False(updates.IsUpdateAvailable(null, "1.0"));
                }

                // Once the server is disposed the request cannot be answered, and the check must
                // return false rather than throw.
                Assert.False(updates.IsUpdateAvailable(licence, "1.0"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }
    }
}
