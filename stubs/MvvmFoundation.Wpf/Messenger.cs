// Stand-in for MvvmFoundation.Wpf (not served here): Messenger, which passes messages by string key
// to the registered callbacks. Receivers are held weakly, so a closed window that registered drops out.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmFoundation.Wpf
{
    public class Messenger
    {
        private readonly Dictionary<string, List<WeakAction>> _actions = new Dictionary<string, List<WeakAction>>();

        public void Register(string message, Action callback)
        {
            Add(message, callback);
        }

        public void Register<T>(string message, Action<T> callback)
        {
            Add(message, callback);
        }

        public void NotifyColleagues(string message)
        {
            Notify(message, null);
        }

        public void NotifyColleagues(string message, object parameter)
        {
            Notify(message, parameter);
        }

        private void Add(string message, Delegate callback)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            if (callback == null)
                throw new ArgumentNullException("callback");
            lock (_actions)
            {
                List<WeakAction> list;
                if (!_actions.TryGetValue(message, out list))
                    _actions[message] = list = new List<WeakAction>();
                list.Add(new WeakAction(callback));
            }
        }

        private void Notify(string message, object parameter)
        {
            List<WeakAction> list;
            lock (_actions)
            {
                if (!_actions.TryGetValue(message, out list))
                    return;
                list.RemoveAll(a => !a.IsAlive);
                list = new List<WeakAction>(list);
            }
            foreach (WeakAction action in list)
                action.Invoke(parameter);
        }

        /// <summary>
        /// A callback whose target is held by a WeakReference; a static method is held as it is.
        /// </summary>
        private class WeakAction
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public WeakAction(Delegate callback)
            {
                _method = callback.Method;
                if (callback.Target != null)
                    _target = new WeakReference(callback.Target);
            }

            public bool IsAlive
            {
                get { return _target == null || _target.IsAlive; }
            }

            public void Invoke(object parameter)
            {
                object target = null;
                if (_target != null)
                {
                    target = _target.Target;
                    if (target == null)
                        return;
                }
                object[] args = _method.GetParameters().Length == 0 ? null : new[] { parameter };
                try
                {
                    _method.Invoke(target, args);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }
    }
}
