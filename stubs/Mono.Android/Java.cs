// Stand-in for the Java types of Mono.Android (Java.Lang, Java.IO) that the app calls.
using System;
using System.IO;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    /// <summary>Base of the Android types; a C# string converts to it, as in Xamarin.</summary>
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing. Mono.Android's Dispose releases the object's Java peer handle, and there
        /// is no peer here.
        /// </summary>
        public void Dispose()
        {
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new JavaString(value);
        }

        class JavaString : Object, ICharSequence
        {
            readonly string value;

            public JavaString(string value)
            {
                this.value = value;
            }

            public override bool Equals(object obj)
            {
                return obj != null && value == obj.ToString();
            }

            public override int GetHashCode()
            {
                return value.GetHashCode();
            }

            public override string ToString()
            {
                return value;
            }
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }

    public class Runtime
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime()
        {
            return runtime;
        }

        public void Gc()
        {
            // This runs the .NET collector. Mono.Android's Gc asks the Java runtime to collect
            // instead.
            GC.Collect();
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            // Like java.io.File, a trailing separator is dropped.
            Path = path.Length > 1 ? path.TrimEnd('/') : path;
        }

        public File(File dir, string name)
        {
            Path = System.IO.Path.Combine(dir.Path, name);
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }
    }
}
