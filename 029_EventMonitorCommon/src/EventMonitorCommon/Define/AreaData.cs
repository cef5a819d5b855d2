/*
 * Holds an area's name and path as plain settable strings.
 */
using System;

namespace EventMonitorCommon.Define
{
    public class AreaData
    {
        public String Name { get; set; }
        public String AreaPath { get; set; }
        
        public AreaData() { }
        
    }
}
