/*
 * Static wrappers over log4net that fetch a logger named after the given type on every call and
 * write one message at the chosen level. Objects passed to Info are first serialized to JSON with
 * Json.NET.
 */
using System;
using log4net;
using Newtonsoft.Json;

namespace Telrerix.Api
{
  public sealed class LogUtils
  {
    public static void Info(Type clazz, System.String message)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      log.Info(message);
    }

    public static void Info(Type clazz, object message)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      // Serializing lets any object be logged as JSON text. An argument typed as string at the
      // call site binds to the string overload instead and is written unchanged.
      log.Info(JsonConvert.SerializeObject(message));
    }

    public static void Error(Type clazz, System.Exception e)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      log.Error(e);
    }

    public static void Error(Type clazz, System.String message)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      log.Error(message);
    }

    public static void Error(Type clazz, System.String message, System.Exception e)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      log.Error(message, e);
    }

    public static void Debug(Type clazz, System.String message)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      log.Debug(message);
    }

    public static void Warn(Type clazz, System.String message)
    {
      log4net.ILog log = log4net.LogManager.GetLogger(clazz.ToString());
      log.Warn(message);
    }
  }
}
