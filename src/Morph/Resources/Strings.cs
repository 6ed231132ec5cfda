// The resource strings of the application's messages, status texts and tooltips.
using System.Resources;

namespace Morph.Resources
{
    /// <summary>
    /// Gives the localized strings as instance properties so that they can be read through an
    /// object held by the application. Each property looks its string up in the current UI
    /// culture at the time it is read.
    /// </summary>
    public class Strings
    {
        /// <summary>
        /// The resource manager of Morph.Resources.Strings, created once when the class is first
        /// used.
        /// </summary>
        private static readonly ResourceManager resourceManager =
            new ResourceManager("Morph.Resources.Strings", typeof(Strings).Assembly);

        public Strings()
        {
        }

        public static ResourceManager ResourceManager
        {
            get { return resourceManager; }
        }

        public string strProgress
        {
            get { return ResourceManager.GetString("strProgress"); }
        }

        public string strCanceled
        {
            get { return ResourceManager.GetString("strCanceled"); }
        }

        public string strError
        {
            get { return ResourceManager.GetString("strError"); }
        }

        public string strFinished
        {
            get { return ResourceManager.GetString("strFinished"); }
        }

        public string strBgNotDownload
        {
            get { return ResourceManager.GetString("strBgNotDownload"); }
        }

        public string strPhotoNotSel
        {
            get { return ResourceManager.GetString("strPhotoNotSel"); }
        }

        public string strAutoMode
        {
            get { return ResourceManager.GetString("strAutoMode"); }
        }

        public string strManualMode
        {
            get { return ResourceManager.GetString("strManualMode"); }
        }

        public string strExchange
        {
            get { return ResourceManager.GetString("strExchange"); }
        }

        public string strGenerate
        {
            get { return ResourceManager.GetString("strGenerate"); }
        }

        public string strSignUp
        {
            get { return ResourceManager.GetString("strSignUp"); }
        }
    }
}
