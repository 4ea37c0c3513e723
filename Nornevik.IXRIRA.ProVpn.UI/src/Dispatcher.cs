/*
 * Implements the dispatcher interface by queuing actions onto the Cocoa main thread without
 * waiting for them. Both Invoke overloads go through InvokeBegin. Exceptions thrown while queuing,
 * and exceptions the action throws later on the main thread, are both sent to the shared exception
 * manager instead of reaching the caller.
 */
using System;
using MonoMac.Foundation;
using UTIL = ELDERIA;


namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class Dispatcher : UTIL::IDispatcher
    {
        public Dispatcher()
        { }


        void UTIL::IDispatcher.Invoke(
            Action action)
        {
            try
            {
                InvokeBegin(action);
            }
            catch (Exception e)
            {
                QUALAREN.ServiceLocator.ExceptionManager.Handle(e);
            }
        }


        void UTIL::IDispatcher.Invoke(
            Action<object> action,
            object args)
        {
            try
            {
                // The argument is captured in a closure so that the one-argument action fits the
                // parameterless path.
                InvokeBegin(() =>
                {
                    action(args);
                });
            }
            catch (Exception e)
            {
                QUALAREN.ServiceLocator.ExceptionManager.Handle(e);
            }
        }





        private static void InvokeBegin(
            Action action)
        {
            var actionTmp = new NSAction(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    QUALAREN.ServiceLocator.ExceptionManager.Handle(e);
                }
            });

            // Returns as soon as the action is queued, so the caller never sees the action's
            // result or its exceptions.
            NSBundle.MainBundle.BeginInvokeOnMainThread(actionTmp);
        }
    }
}
