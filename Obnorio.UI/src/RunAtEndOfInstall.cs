/*
 * Installer hooked into setup's commit step: it creates a 30-day license when none exists, then
 * starts the program named by the "run" context parameter, then lets the base installer finish
 * committing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using System.Configuration.Install;
using Obnorio.Licensing;
using System.Collections;

namespace Obnorio.UI
{
    [RunInstaller(true)]
    public class RunAtEndOfInstall : Installer
    {
        public RunAtEndOfInstall()
        {
        }

        private void CreateLicense()
        {
            var manager = new ObnorioLicenseManager();

            if (manager.LicenseExists() == false)
            {
                // The license window runs from local time now to 30 days later; an existing
                // license is left untouched.
                DateTime now = DateTime.Now;

                manager.Save(manager.CreateLicense(now, now.AddDays(30)));
            }
        }

        private void RunObnorio()
        {
            string filename = base.Context.Parameters["run"];

            // Nothing is launched if the "run" path does not point to an existing file.
            if (File.Exists(filename))
            {
                Process.Start(filename);
            }
        }

        public override void Commit(IDictionary savedState)
        {
            this.CreateLicense();
            this.RunObnorio();
            base.Commit(savedState);
        }

        private void ReRegister()
        {
            string filename = base.Context.Parameters["run"];

            var fileInfo = new FileInfo(filename);

            string fileToRegister = Path.Combine(fileInfo.DirectoryName, "register.bat");

            if (File.Exists(fileToRegister))
            {
                Process.Start(fileToRegister);
            }
        }
    }

}
