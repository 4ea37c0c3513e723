using System.ComponentModel;
using System;

namespace ELDERIA
{
    public static class DebugHelper
    {
        /// <summary>
        /// Writes every property name and value of obj to the console, one per line.
        /// </summary>
        public static void DumpObjectProperties(
            Object obj)
        {
            // Get the properties we will show
            // Of course, you might want to cache these for efficiency
            PropertyDescriptorCollection pdc
                = TypeDescriptor.GetProperties(
                    obj
                    );

            // Display the properties
            foreach (PropertyDescriptor pd in pdc)
            {
                // A property whose getter throws is dropped silently, so the remaining properties
                // still print but the dump may be incomplete.
                try
                {
                    string name = pd.Name;
                    Object val = pd.GetValue(obj);

                    Console.WriteLine(
                        "{0} = {1}", name, val);
                }
                catch
                {

                }
            }
        }
    }
}
