/*
 * Marker attribute that declares no members or data.
 */
using System;

namespace Garlavel
{
    public class PSPAttribute : Attribute
    {
        public PSPAttribute()
        {

        }
    }
}
