/*
 * A Unity interception behavior that writes each intercepted call to the console. Invoke first
 * passes the call on to the next behavior, then logs it, and returns that result unchanged. A
 * property setter is logged with the property name and its new value, getters are not logged, and
 * other methods are logged with their name and arguments. WillExecute is always true, and
 * GetRequiredInterfaces adds no interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Nornevik.Util
{
    public class LogerInterceptionBehavior : Microsoft.Practices.Unity.InterceptionExtension.IInterceptionBehavior
    {
        IEnumerable<Type> Microsoft.Practices.Unity.InterceptionExtension.IInterceptionBehavior.GetRequiredInterfaces()
        {
            return Enumerable.Empty<Type>();
        }

        Microsoft.Practices.Unity.InterceptionExtension.IMethodReturn Microsoft.Practices.Unity.InterceptionExtension.IInterceptionBehavior.Invoke(Microsoft.Practices.Unity.InterceptionExtension.IMethodInvocation input, Microsoft.Practices.Unity.InterceptionExtension.GetNextInterceptionBehaviorDelegate getNext)
        {
            // The call runs before the log line, so each line is written after the intercepted
            // method has run.
            var result = getNext()(input, getNext);
            Log(input);

            return result;
        }

        private void Log(Microsoft.Practices.Unity.InterceptionExtension.IMethodInvocation input)
        {
            if (input.MethodBase.Name.StartsWith("set_"))
            {
                // Substring(4) removes "set_", so set_Name with "x" is logged as "Type.Name is set
                // to \"x\"."
                Console.WriteLine("{0}.{1} is set to \"{2}\".", input.MethodBase.DeclaringType.FullName,
                    input.MethodBase.Name.Substring(4), Convert.ToString(input.Arguments[0]));
            }
            else if (!input.MethodBase.Name.StartsWith("get_"))
            {
                if (input.Arguments.Count == 0)
                {
                    Console.WriteLine("{0}.{1} is called.", input.MethodBase.DeclaringType.FullName,
                        input.MethodBase.Name);
                }
                else if (input.Arguments.Count == 1)
                {
                    Console.WriteLine("{0}.{1} is called with parameter: {2}.", input.MethodBase.DeclaringType.FullName,
                        input.MethodBase.Name, Convert.ToString(input.Arguments[0]));
                }
                else
                {
                    Console.WriteLine("{0}.{1} is called with parameters: {2}.", input.MethodBase.DeclaringType.FullName,
                        input.MethodBase.Name, string.Join(", ", input.Arguments.Cast<object>().Select(item => Convert.ToString(item))));
                }
            }
        }


        bool Microsoft.Practices.Unity.InterceptionExtension.IInterceptionBehavior.WillExecute
        {
            get { return true; }
        }
    }
}
