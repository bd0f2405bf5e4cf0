/*
 * Checks whether Outlook can be automated on this machine and reads an Outlook version number from
 * the registry. IsOutlookInstalled first asks COM for the version-independent ProgID and, only if
 * that fails, scans the current user's Office key for the highest numeric subkey and retries with
 * a versioned ProgID. GetOfficeVersion works on its own from the CurVer value and falls back to 9.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Globalization;

namespace QuadaLia
{
    class OutlookCheck
    {
        public bool IsOutlookInstalled()
        {
            Type officeType = Type.GetTypeFromProgID("Outlook.Application", false);
            if (officeType == null)
            {
                RegistryKey officeKey = null;

                try
                {
                    officeKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office", false);
                    if (officeKey != null)
                    {
                        // Keeps the highest subkey name that parses as a number; names that don't
                        // parse leave ver at 0 and so never win. For subkeys 11.0, 12.0 and Common
                        // the result is 12.
                        double version = 0,
                               ver = 0;

                        string[] subKeyNames = officeKey.GetSubKeyNames();

                        for (int i = 0; i < subKeyNames.Length; i++)
                        {
                            ver = 0;
                            try
                            {
                                // Parsing with the en-US number format makes the dot the decimal
                                // separator whatever the user's culture is.
                                ver = Convert.ToDouble(subKeyNames[i], CultureInfo.CreateSpecificCulture("en-US").NumberFormat);
                            }
                            catch { }

                            if (ver > version)
                            {
                                version = ver;
                            }
                        }
                        officeKey.Close();

                        if (version != 0)
                        {
                            // ToString uses the current culture, so a comma separator is turned
                            // back into a dot; version 12 gives the ProgID Outlook.Application.12.
                            officeType = Type.GetTypeFromProgID("Outlook.Application." + version.ToString().Replace(",", "."), false);
                        }
                    }
                }
                catch
                {
                    if (officeKey != null) officeKey.Close();
                }
            }

            return officeType != null;
        }

        public int GetOfficeVersion()
        {
            RegistryKey outlookKey = null;
            try
            {
                outlookKey = Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer", false);
                if (outlookKey != null)
                {
                    string strOutlookVersion = outlookKey.GetValue("", "Outlook.Application.9").ToString();
                    outlookKey.Close();
                    // For a CurVer value of Outlook.Application.12 the text after the last dot,
                    // 12, is returned. A missing value uses the default string, and a parse
                    // failure falls through to return 9.
                    int index = strOutlookVersion.LastIndexOf(".");
                    if (index >= 0)
                    {
                        strOutlookVersion = strOutlookVersion.Remove(0, index + 1);
                        return Convert.ToInt32(strOutlookVersion);
                    }
                }
            }
            catch (Exception)
            {
                if (outlookKey != null) outlookKey.Close();
            }

            return 9;
        }

    }
}
