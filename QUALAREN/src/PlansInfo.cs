/*
 * Holds three plan strings that start empty; the private constructor allows creating instances
 * only from inside this class.
 */
using System;

namespace QUALAREN
{
    class PlansInfo
    {
        private PlansInfo()
        {
            plan1 = String.Empty;
            plan2 = String.Empty;
            plan3 = String.Empty;
        }
        public string plan1 { get; set; }    
        public string plan2 { get; set; }        
        public string plan3 { get; set; }
    }
}
