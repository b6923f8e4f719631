using System;
using System.Collections.Generic;

namespace CalmeTor.Forms.Controls
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using Xamarin.Forms;

    /// <summary>
    /// File helpers whose relative names resolve under the MyDocuments special folder.
    /// </summary>
    public static class FileExtention
    {


        //method to write to file
        // this method appends the text to the End of the file
        // there are other ways to write to a file
        //  But this one is good enough for our purpose
        // We use the Using method so there is no need to close the connection after use
        public static void WriteToGivenPath(this string removeString, string path)
        {
            string systemPath = PathResolver(path);
            // Append creates the file if it is missing. Each call adds exactly one line.
            using (FileStream fs = new FileStream(systemPath, FileMode.Append, FileAccess.Write, FileShare.Write))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.WriteLine(removeString);
                writer.Flush();
                writer.Close();
                fs.Close();
            }
        }

        //method to get the path from where you want to perform read write operation

        /// <summary>
        ///  Reads the from given path.
        /// </summary>
        /// <returns>The from given path.</returns>
        /// <param name="path">Path.</param>
        public static IEnumerable<string> ReadFromGivenPath(string path)
        {
            string systemPath = PathResolver(path);

            // File.ReadLines is lazy. The file is opened when the result is enumerated, not here,
            // so it must still exist at that point.
            if (File.Exists(systemPath))
            {
                return File.ReadLines(systemPath);
            }

            //return a single empty line if the file does not exist
            return new string[] { string.Empty };
        }


        /// <summary>
        /// Gets the folder path.
        /// </summary>
        /// <returns>The folder path.</returns>
        private static string PathResolver(string path)
        {

            var personalPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            
            // Path.Combine returns the second argument unchanged when it is an absolute path.
            return Path.Combine(personalPath, path);
        }
    }



}
