using System;

namespace Obnorio.Licensing
{
    /// <summary>
    /// Represents a Obnorio license key. Supports initializing
    /// dates where an install date is expected (evaluation license
    /// for example) or when a licensed user is expected (like an OEM 
    /// or retail buyer).
    /// </summary>
    public class ObnorioLicense
    {
        /// <summary>
        /// Starts invalid, non-permanent and with an empty key. Name and email stay null, and both
        /// dates are DateTime.MinValue.
        /// </summary>
        public ObnorioLicense()
        {
            m_isPermanent = false;
            m_isValid = false;
            m_key = string.Empty;
            
        }

        /// <summary>
        /// Creates a new instance of the license class. If the key isn't
        /// valid, <see cref="IsValid"/> will be set to false.
        /// </summary>
        /// <param name="name">Licensed user's name.</param>
        /// <param name="email">Licensed user's email address.</param>
        /// <param name="key">License key.</param>
        /// <param name="installDate">Date of installation.</param>
        /// <remarks>Licenses created using this constructor are considered permanent licenses.</remarks>
        public ObnorioLicense(string name, string email, string key, DateTime installDate)
        {
            // Determine if the key is valid
            if (key == LicenseUtility.GetMD5Hash(string.Format("{0}{2}{1}{2}", name, email, Environment.NewLine)))
            {
                // The expected key is the MD5 of name + NewLine + email + NewLine. It depends on
                // the platform's line ending and must be lowercase hex to match.
                m_isValid = true;
                m_isPermanent = true;
            }
            else
            {
                m_isValid = false;
                // Permanent is set even for a bad key, so IsValid returns the stored false and
                // never consults the expiry date.
                m_isPermanent = true;
            }

            // Assign items
            m_name = name;
            m_email = email;
            m_key = key;
            m_installDate = installDate;
        }

        /// <summary>
        /// Creates a new trial license instance and computes whether the
        /// key is valid or not.
        /// </summary>
        /// <param name="installDate">Date of installation.</param>
        /// <param name="expirationDate">Date of expiration.</param>
        /// <param name="key">License key.</param>
        /// <remarks>Licenses created using this constructor are considered time-bound.</remarks>
        public ObnorioLicense(DateTime installDate, DateTime expirationDate, string key)
        {
            // Since we're comparing DateTime values loaded from the registry
            // we need to get rid of any millisecond data.
            installDate = LicenseUtility.CleanDate(installDate);
            expirationDate = LicenseUtility.CleanDate(expirationDate);

            // Assign items
            InstallDate = installDate;
            ExpireDate = expirationDate;

            // Determine if the key is valid
            var manager = new ObnorioLicenseManager();
            // The cleaned dates are passed here, so the expected key is built from the same
            // truncated values that were assigned above.
            string potentialKey = manager.GetLicenseKey(installDate, expirationDate);
            if (key == potentialKey)
            {
                // If the key is valid, determine if it has expired
                DateTime now = DateTime.Now;
                // Both bounds are inclusive, in local time: valid from installDate through
                // expirationDate.
                if (now.CompareTo(installDate) >= 0 && now.CompareTo(expirationDate) <= 0)
                {
                    m_isValid = true;

                }
                else
                {
                    m_isValid = false;
                }
            }
            else
            {
                m_isValid = false;
            }

            // We don't collect information of evaluation keys :P
            m_name = "Evaluation";
            // m_isPermanent keeps its default false here, so IsValid rechecks expiry on every
            // read.
            m_email = "";
            m_key = key;            
        }

        private DateTime m_installDate;
        public DateTime InstallDate
        {
            get { return m_installDate; }
            set { m_installDate = value; }
        }

        private DateTime m_expireDate;
        public DateTime ExpireDate
        {
            get { return m_expireDate; }
            set { m_expireDate = value; }
        }

        private bool m_isPermanent;
        public bool IsPermanent
        {
            get { return m_isPermanent; }
        }

        private bool m_isValid;
        public bool IsValid
        {
            get
            {
                // Permanent licenses skip date checks. A time-bound license goes invalid once
                // local time passes ExpireDate, even if it was valid at construction. The install
                // date is not rechecked.
                if (IsPermanent)
                    return m_isValid;
                else
                {
                    if (DateTime.Now > this.ExpireDate)
                        return false;
                    else
                        return m_isValid;
                }
            }
        }

        private string m_name;
        public string Name
        {
            get { return m_name; }
        }

        private string m_email;
        public string Email
        {
            get { return m_email; }
        }

        private string m_key;
        public string Key
        {
            get { return m_key; }
        }
        
    }
}
