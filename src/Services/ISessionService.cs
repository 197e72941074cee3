using System.Collections.Generic;

namespace DiffAmpCalc.Services
{
    /// <summary>
    /// Defines a mechanism to save and restore session data and settings.
    /// </summary>
    public interface ISessionContributor
    {
        /// <summary>
        /// Given a dictionary of key-value pairs as input, populate the UI.
        /// </summary>
        /// <param name="session"></param>
        void PopulateFromSession(Dictionary<string, string> session);

        /// <summary>
        /// Given a blank dictionary of key-value pair to copy UI settings, 
        /// return a dictionary that contains UI data.
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetSessionData();
    }

    /// <summary>
    /// Interface to the UI Session service.
    /// </summary>
    public interface ISessionService
    {
        /// <summary>
        /// Load the session from files, and return a dictionary of key-value pairs.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="sourcePath"></param>
        /// <returns></returns>
        Dictionary<string, string> Load (string sourceFile, string sourcePath);

        /// <summary>
        /// Save the given dictionary into a file.
        /// </summary>
        /// <param name="sessionData"></param>
        /// <param name="destinationFile"></param>
        /// <param name="destinationPath"></param>
        void Save (Dictionary<string, string> sessionData, string destinationFile, string destinationPath);

        /// <summary>
        /// Delete the named file.
        /// </summary>
        /// <param name="targetFile"></param>
        /// <param name="targetPath"></param>
        void Delete(string targetFile, string targetPath);

        /// <summary>
        /// Enumerate the session files in folder indicated by path.
        /// </summary>
        /// <param name="fileToIgnore"></param>
        /// <returns></returns>
        List<string> Enumerate(string fileToIgnore);

        bool Exists (string destinationFile, string destinationPath);
    }
}
