/*
 * Loads, saves, deletes, lists and checks sessions stored as JSON files, each holding a
 * string-to-string dictionary. Each method builds a default folder from the user's Documents
 * folder plus two app settings. Load, Save, Delete and Exists use the caller's path instead when
 * it is not empty, while Enumerate always lists the default folder. File names are passed without
 * the ".json" extension, which the methods add or strip.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace DiffAmpCalc.Services
{
    public class SessionService : ISessionService
    {
        public Dictionary<string, string> Load(string sourceFile, string sourcePath)
        {
            // The two settings are appended with no separator, so each must carry its own leading
            // backslash. A missing setting makes ToString throw.
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() + ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
            string fileType = ".json";
            directory = (sourcePath == "") ? directory : sourcePath;
            // A missing file makes ReadAllText throw.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(string.Format("{0}\\{1}{2}", directory, sourceFile, fileType)));
        }

        public void Save(Dictionary<string, string> model, string destinationFile, string destinationPath)
        {
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() + ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
            string defaultFileName = "DiffAmpCalc.json";
            string jsonString = JsonConvert.SerializeObject(model, Formatting.Indented);
            directory = (destinationPath == "") ? directory : destinationPath;
            if (!jsonString.Trim().Equals(""))
            {
                // A blank destinationFile falls back to "DiffAmpCalc.json", and WriteAllText
                // overwrites an existing file of that name.
                string fileName = (destinationFile.Trim().Equals("")) ? defaultFileName : $"{destinationFile.Trim()}.{"json"}";

                File.WriteAllText(string.Format("{0}\\{1}", directory, fileName), jsonString);
            }
        }

        public void Delete(string targetFile, string targetPath)
        {
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() + ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
            string fileType = ".json";
            directory = (targetPath == "") ? directory : targetPath;
            File.Delete(string.Format("{0}\\{1}{2}", directory, targetFile, fileType));
        }

        public List<string> Enumerate(string fileToIgnore)
        {
            var fileList = new List<string>();
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() + ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
            string fileType = "*.json";

            DirectoryInfo dirInfo = new DirectoryInfo(directory);

            foreach (var f in dirInfo.GetFiles(fileType))
            {
                // Replace strips every ".json" occurrence in the name, and a name equal to
                // fileToIgnore is left out of the list.
                if (!f.Name.Replace(".json", "").Equals(fileToIgnore))
                {
                    fileList.Add(f.Name.Replace(".json", ""));
                }
            }
            return fileList;
        }

        public bool Exists(string destinationFile, string destinationPath)
        {
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigurationManager.AppSettings["RALDARENDirectory"].ToString() + ConfigurationManager.AppSettings["SessionSaveDirectory"].ToString();
            directory = (destinationPath == "") ? directory : destinationPath;
            // Uses the same folder rule and name-plus-".json" form as Load, so a true result
            // points at the file Load would read.
            return File.Exists(string.Format("{0}\\{1}{2}", directory, destinationFile, ".json"));
        }
    }
}
