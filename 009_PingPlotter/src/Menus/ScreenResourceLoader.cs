/*
 * Looks up named resources as bytes, streams or strings, first through BundleFileProvider and,
 * when that gives null, through ScreenResources.Resources. The interface methods ReadBytes,
 * OpenRead and ReadString call the matching Get method with required set to true. In that case
 * EnsureFound throws when both sources return null; with required false the caller gets null back.
 * The private constructor keeps Instance as the only object.
 */
using System;
using System.IO;
using App.Platform;
using Ui;

namespace Menus
{
    public class ScreenResourceLoader : IContentStore
    {
        static public ScreenResourceLoader Instance = new ScreenResourceLoader();

        public byte[] ReadBytes(string name) => GetBytes(name, true);

        public byte[] GetBytes(string name, bool required)
        {
            var result = BundleFileProvider.Instance.ReadBytes(name);
            if (result == null)
            {
                // The fallback is asked with required false, so the decision to throw is made only
                // by EnsureFound below.
                result = ScreenResources.Resources.GetBytes(name, false);
            }

            EnsureFound(required, result, name);

            return result;
        }

        public Stream OpenRead(string name) => GetStream(name, true);

        public Stream GetStream(string name, bool required)
        {
            var result = BundleFileProvider.Instance.OpenRead(name);
            if (result == null)
            {
                result = ScreenResources.Resources.GetStream(name, false);
            }

            EnsureFound(required, result, name);

            return result;
        }

        public string ReadString(string name) => GetString(name, true);

        public string GetString(string name, bool required)
        {
            var result = BundleFileProvider.Instance.ReadString(name);
            if (result == null)
            {
                result = ScreenResources.Resources.GetString(name, false);
            }

            EnsureFound(required, result, name);

            return result;
        }

        void EnsureFound(bool required, object value, string name)
        {
            if(required && value == null)
            {
                // The message is a fixed prefix followed by the requested name.
                throw new Exception(StringTable.GetString706() + name);
            }
        }

        private ScreenResourceLoader() { }
    }
}
