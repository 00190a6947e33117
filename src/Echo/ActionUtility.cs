using System;
using System.Linq;

namespace Echo
{
    public static class ActionUtility
    {
        /// <summary>
        /// Invokes once and clears the subscribers, keeping only those added during the call.
        /// </summary>
        public static void InvokeKeepingNewSubscribers(ref Action action)
        {
            if (action == null) return;

            int numSubscribersBeforeInvoke = action.GetInvocationList().Length;
            
            action();
                    
            // A subscriber may have cleared the action during the call.
            if (action == null) return;
            
            int numSubscribersAfterInvoke = action.GetInvocationList().Length;

            if (numSubscribersAfterInvoke > numSubscribersBeforeInvoke)
            {
                int numNewSubscribers = numSubscribersAfterInvoke - numSubscribersBeforeInvoke;
                
                // New subscribers are taken as the entries after the original count, assuming they
                // were appended at the end.
                Delegate[] newSubscribers = action.GetInvocationList().Skip(numSubscribersBeforeInvoke).Take(numNewSubscribers).ToArray();
                action = null;
                
                foreach (Delegate subscriber in newSubscribers)
                {
                    action += (Action)subscriber;
                }
            }
            else
            {
                // Removing subscribers during the call also lands here, so everything is cleared.
                action = null;
            }
        }
    }
}
