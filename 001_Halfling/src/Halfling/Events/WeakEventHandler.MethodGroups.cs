/*
 * Subscribe and Unsubscribe accept an untyped Delegate and both go through InvokeTyped.
 * InvokeTyped looks up the event on TSource, requires its handler type to be
 * EventHandler<TEventArgs>, and rebinds the handler to that exact type if needed. It then calls
 * the public static generic WeakEventHandler method of the same name, with type arguments TSource
 * and TEventArgs, through reflection, and rethrows any exception from that call unwrapped.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Halfling.Events
{
  public static partial class WeakEventHandler
  {
    #region Method Groups

    /// <summary>
    /// Subscribes a method group (a handler whose event-args type the compiler can't infer) to the specified event
    /// on source object. The handler is bound as the event's own <see cref="EventHandler{TEventArgs}"/> type.
    /// </summary>
    public static void Subscribe<TSource>(TSource source, string eventName, Delegate eventHandler, bool allowNonPublic = false) where TSource : class
    {
      InvokeTyped<TSource>(nameof(Subscribe), source, eventName, eventHandler, allowNonPublic);
    }

    /// <summary>
    /// Unsubscribes a method group subscribed by <see cref="Subscribe{TSource}(TSource, string, Delegate, bool)"/>.
    /// </summary>
    public static void Unsubscribe<TSource>(TSource source, string eventName, Delegate eventHandler, bool allowNonPublic = false) where TSource : class
    {
      InvokeTyped<TSource>(nameof(Unsubscribe), source, eventName, eventHandler, allowNonPublic);
    }

    private static void InvokeTyped<TSource>(string methodName, TSource source, string eventName, Delegate eventHandler, bool allowNonPublic) where TSource : class
    {
      if (source == null) throw new ArgumentNullException(nameof(source));
      if (eventName == null) throw new ArgumentNullException(nameof(eventName));
      if (eventHandler == null) throw new ArgumentNullException(nameof(eventHandler));

      var eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
      Type handlerType = eventInfo.EventHandlerType;
      // Only EventHandler<T> events pass, because its single type argument supplies TEventArgs;
      // for example, EventHandler<MouseEventArgs> gives MouseEventArgs.
      if (!handlerType.IsGenericType || handlerType.GetGenericTypeDefinition() != typeof(EventHandler<>))
      {
        throw new InvalidOperationException($"Event '{eventName}' is of type {handlerType}, not EventHandler<TEventArgs>.");
      }

      // A delegate of another type with a matching signature is rebuilt over the same target and
      // method; if the method cannot bind to handlerType, CreateDelegate throws ArgumentException.
      Delegate typed = eventHandler.GetType() == handlerType
        ? eventHandler
        : Delegate.CreateDelegate(handlerType, eventHandler.Target, eventHandler.Method);
      // Single requires exactly one public static generic method with this name and two type
      // parameters; adding a second such overload would make this throw.
      MethodInfo method = typeof(WeakEventHandler).GetMethods(BindingFlags.Public | BindingFlags.Static)
        .Single(m => m.Name == methodName && m.IsGenericMethodDefinition && m.GetGenericArguments().Length == 2);
      try
      {
        // The argument array must match that overload's parameters in order: source, eventName,
        // handler, allowNonPublic.
        method.MakeGenericMethod(typeof(TSource), handlerType.GetGenericArguments()[0])
          .Invoke(null, new object[] { source, eventName, typed, allowNonPublic });
      }
      catch (TargetInvocationException ex) when (ex.InnerException != null)
      {
        // Rethrows the inner exception with its original stack trace, so callers see the real
        // error rather than TargetInvocationException.
        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
      }
    }

    #endregion
  }
}
