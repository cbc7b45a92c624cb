/*
 * Surface for showing messages, errors and the about box, and for reading license and preferences.
 */
using System;
using Obnorio.Licensing;

namespace Obnorio.UI.Interfaces
{
     public interface IObnorioUI
    {
        void ShowMessage(ObnorioRequest request, string message);

        /// <summary>
        /// Overload that takes an explicit title.
        /// </summary>
        void ShowMessage(ObnorioRequest request, string title, string message);
        
        void ShowAboutBox();  
      
        void ShowError(ObnorioRequest request, Exception ex);

        ObnorioLicense License { get; }

        IObnorioPreferences Preferences { get; }
     }
}
