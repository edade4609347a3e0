/*
 * Starts the update process by creating a GallefenUpdateManager and calling OnStart with null. Any
 * exception is passed to the shared EventManager instead of propagating, so it reaches the error
 * service only in debug mode.
 */
using System;
using System.Xml.XPath;
using System.ServiceModel;
using Gallefen;

namespace VitalZenUpdater
{
    public class Updater
    {
        string m_MainDir = @"C:\Temp\IVZ\CMD\";
        public string LocalPyx
        {
            get
            {
                return @"c:\pyxvital\";
            }
        }

        public void Start()
        {
            try
            {
                GallefenUpdate.GallefenUpdateManager updateManager = new GallefenUpdate.GallefenUpdateManager();
                updateManager.OnStart(null);
            }
            catch (Exception ex)
            {
                Gallefen.EventManager.Instance.SetExeption(ex);

            }
        }
    }
}
