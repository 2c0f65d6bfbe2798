/*
 * Calls contract operations named by a string: Find resolves the method, Invoke runs it on a
 * channel, Result unboxes its return, and CloseOrAbort shuts a channel or factory down without
 * throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceModel;

namespace Talrelia.Services
{
    /// <summary>
    /// Calls a contract operation on a channel by its name, looking through the interfaces the contract inherits.
    /// </summary>
    internal static class OperationInvoker
    {
        public static MethodInfo Find(Type contract, string operationName)
        {
            // GetMethod on an interface type skips its base interfaces, so the contract is tried
            // first, then each inherited one; overloads of one name on a single interface throw
            // AmbiguousMatchException.
            MethodInfo operation = new[] { contract }.Concat(contract.GetInterfaces())
                .Select(i => i.GetMethod(operationName)).FirstOrDefault(m => m != null);
            if (operation == null)
            {
                throw new MissingMethodException(contract.FullName, operationName);
            }
            return operation;
        }

        public static object Invoke(MethodInfo operation, object channel, object[] args)
        {
            try
            {
                return operation.Invoke(channel, args);
            }
            catch (TargetInvocationException exception)
            {
                // Rethrows the inner exception with its stack, so callers' catch filters see
                // CommunicationException or FaultException, not TargetInvocationException.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        public static void CloseOrAbort(ICommunicationObject communicationObject)
        {
            try
            {
                if (communicationObject.State == CommunicationState.Opened)
                {
                    communicationObject.Close();
                }
                else
                {
                    communicationObject.Abort();
                }
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }

        public static T Result<T>(object result)
        {
            // A null return becomes default(T), so Invoke<int> on a void operation gives 0 instead
            // of a NullReferenceException from unboxing null.
            return result == null ? default(T) : (T)result;
        }
    }
}
