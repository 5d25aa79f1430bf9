/*
 * Collects paths of .xml files under a directory, either exactly two folder levels down or at any
 * depth, adding them to a Collection through the AddRange extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
namespace Evritra.SimpleTap.AddonInfo
{
    public static class XmlFileHelper
    {
        private const string ALL_XML_FILES = "*.xml";
        public static Collection<string> getTileFiles(string directory)
        {
            Collection<string> files = new Collection<string>();
            // Only grandchild folders are searched: root/a/b/x.xml is found, but root/a/x.xml and
            // root/x.xml are not.
            foreach (string s in Directory.GetDirectories(directory))
            {
                foreach (string c in Directory.GetDirectories(s))
                {
                    files.AddRange(Directory.GetFiles(c, ALL_XML_FILES));
                }
            }
            return files;
        }

        public static Collection<string> getFilesRecursive(string directory)
        {
            Collection<string> files = new Collection<string>();
            Stack<string> stack = new Stack<string>();
            stack.Push(directory);
            // Depth-first walk with an explicit stack, so deep trees don't grow the call stack.
            while (stack.Count > 0)
            {
                string currentDir = stack.Pop();

                // A folder that cannot be read is skipped with its whole subtree, and the walk
                // goes on.
                try
                {
                    files.AddRange(Directory.GetFiles(currentDir, ALL_XML_FILES));
                    foreach (string dirName in Directory.GetDirectories(currentDir))
                    {
                        stack.Push(dirName);
                    }
                }
                catch
                {
                }
            }
            return files;
        }
    }
}
