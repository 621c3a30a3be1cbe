/*
 * Hands out Android-backed loggers. Every overload builds a new AndroidLogger from the name or
 * type alone and ignores any repository or assembly argument. Two calls with the same name
 * therefore return separate instances with separate levels and subscribers.
 */
using System;
using System.Reflection;

namespace Talralor.DotNETLibrary.Log.Android
{
    public class LogProvider : ILogProvider
    {
        public ILog CreateLogger(string name)
        {
            return new AndroidLogger(name);
        }

        public ILog CreateLogger(Type type)
        {
            return new AndroidLogger(type);
        }

        public ILog CreateLogger(Assembly repositoryAssembly, string name)
        {
            return new AndroidLogger(name);
        }

        public ILog CreateLogger(Assembly repositoryAssembly, Type type)
        {
            return new AndroidLogger(type);
        }

        public ILog CreateLogger(string repository, string name)
        {
            return new AndroidLogger(name);
        }

        public ILog CreateLogger(string repository, Type type)
        {
            return new AndroidLogger(type);
        }
    }
}
