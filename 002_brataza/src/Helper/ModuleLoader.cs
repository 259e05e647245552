/*
 * Loads plug-in assemblies by full assembly name from the local storage folder, accepting only
 * names listed in Constants.dynamicLoadedModules. LoadModule first tries the DLL already on disk.
 * If that file is missing or fails validation, it writes the copy embedded as a WPF pack resource
 * over it and tries once more. Every load goes through ValidateModule, which requires the file's
 * assembly identity to match the requested full name and its file version to equal the one
 * recorded in ModuleList.Modules. For modules in Constants.skipFullNameValidationModules, only the
 * public key token has to match.
 */
using brataza.Resources.Modules;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows.Resources;
using System.Windows;
using System.Text.RegularExpressions;

namespace brataza.Helper
{
    class ModuleLoader
    {
        private const string tag = "ModuleLoader";

        private const string moduleExt = ".dll";

        private const string moduleUriTemplate = "pack://application:,,,/Resources/Modules/{0}.dll";

        private const string publicTokenPattern = @"PublicKeyToken=([^,]+)";

        private static readonly char[] splitors = ",".ToArray();

        public static Assembly LoadModule(string moduleName)
        {
            string path = LocalStorageManager.Instance.LocalStoragePath;
            var name = moduleName.Split(splitors, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (string.IsNullOrWhiteSpace(name) || !Constants.dynamicLoadedModules.Contains(name)) //security issue fix 3: forbid load other assemblies
            {
                return null;
            }
            var modulePath = Path.Combine(path, name + moduleExt);
            Assembly assembly = null;
            try{
                // An exception here, such as a file GetAssemblyName cannot read, ends the call
                // with null at once. The embedded copy is tried only when LoadFrom returns null.
                assembly = LoadFrom(modulePath, moduleName);
            }catch(Exception exception){
                Logger.Error("Cannot load assembly", tag);
                Logger.Error(exception.ToString(), tag);
                return assembly;
            }
            if(assembly != null)
            {
                return assembly;
            }
            // Overwrites whatever file is at modulePath, including one that has just failed
            // validation.
            if (!CopyAssemblyFromResource(name, modulePath))
            {
                return null;
            }

            try{
                assembly = LoadFrom(modulePath, moduleName);
            }catch(Exception exception){
                Logger.Error("Cannot load assembly", tag);
                Logger.Error(exception.ToString(), tag);
            }

            return assembly;
        }

        /// <summary>
        /// Copies the running WPF application's embedded resource
        /// Resources/Modules/&lt;name&gt;.dll to filePath and reports success. Any exception while
        /// opening or copying is logged and gives false.
        /// </summary>
        public static bool CopyAssemblyFromResource(string moduleName, string filePath)
        {
            bool ok = false;
            var uriStr = _getResourceUri(moduleName);
            if (string.IsNullOrEmpty(uriStr))
            {
                Logger.Warn("can not generate module resource uri", tag);
                return ok;
            }

            try
            {
                StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri(uriStr));
                using (resourceInfo.Stream)
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        resourceInfo.Stream.CopyTo(fs);
                    }
                }
                ok = true;
            }
            catch (Exception e)
            {
                Logger.Error("Can not load module " + moduleName, tag);
                Logger.Error(e.ToString(), tag);
            }

            return ok;
        }

        private static string _getResourceUri(string moduleName)
        {
            return string.Format(moduleUriTemplate, moduleName);
        }

        private static Assembly LoadFrom(string filePath, string moduleName)
        {
            // Returns null instead of throwing when the file is absent, which lets LoadModule fall
            // back to the embedded copy.
            if(!File.Exists(filePath))
            {
                return null;
            }
            Logger.Debug("Loading assembly from " + filePath, tag);
            // Reads the assembly identity from the file without loading it, so a rejected file is
            // never loaded.
            var asmName = AssemblyName.GetAssemblyName(filePath);
            if (ValidateModule(asmName, filePath, moduleName))
            {
                // LoadFile loads this exact path. The referenced assemblies are only logged, not
                // loaded.
                var asm = Assembly.LoadFile(filePath);
                Logger.Debug(string.Format("Dependencies of {0}", moduleName), tag);
                foreach (var reference in asm.GetReferencedAssemblies())
                {
                    Logger.Debug(reference.FullName, tag);
                }
                return asm;
            }
            else
            {
                //invalid assemlby copied from local path or unknown issue
                //do not use local assembly anymore
                Logger.Warn(string.Format("Module name are not match with assembly {0} != {1}", asmName.FullName, moduleName), tag);
                return null;
            }
        }

        /// <summary>
        /// Returns the text before the first comma, the whole string when there is no comma, and
        /// null for null.
        /// </summary>
        private static string GetModuleName(string fullName)
        {
            if(fullName != null)
            {
                var index = fullName.IndexOf(',');
                if(index != -1)
                {
                    return fullName.Substring(0, index);
                }
                return fullName;
            }
            return fullName;
        }

        private static bool ValidateModule(AssemblyName assembly, string assemblyPath, string moduleName)
        {
            // An exact, case-sensitive match of the whole display name, including version, culture
            // and token.
            var matched = assembly.FullName == moduleName;
            //for npp, we must check if the assembly is valid.
            if (!matched && Constants.skipFullNameValidationModules.Contains(GetModuleName(moduleName)))
            {
                // For modules on the skip list, a mismatch is retried on the public key token
                // alone, compared case-insensitively. If the requested name has no token the
                // mismatch stands, and if the file's name has none it fails.
                Regex regex = new Regex(publicTokenPattern);
                var matchName = regex.Match(moduleName);
                if (matchName.Success)
                {
                    var token = matchName.Groups[1].Value;
                    var matchToken = regex.Match(assembly.FullName);
                    if (matchToken.Success)
                    {
                        matched = token.Equals(matchToken.Groups[1].Value, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        matched = false;
                    }
                }
            }

            //verify version number
            if (matched)
            {
                // Scans the two-column table of module name and expected file version, and only
                // the first row whose name matches counts. A module absent from the table keeps
                // the result of the name check.
                for (int i = 0; i < ModuleList.Modules.GetLength(0); i++)
                {
                    var listedName = ModuleList.Modules.GetValue(i, 0) as string;
                    if (assembly.Name.Equals(listedName, StringComparison.OrdinalIgnoreCase))
                    {
                        var curVersion = ModuleList.Modules.GetValue(i, 1) as string;
                        var ver = FileVersionInfo.GetVersionInfo(assemblyPath);
                        if(ver != null && ver.FileVersion == curVersion)
                        {
                            matched = true;
                            break;
                        }
                        else
                        {
                            matched = false;
                            break;
                        }
                    }
                }
            }

            return matched;
        }
    }
}
