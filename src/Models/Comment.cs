/*
 * Holds currency, sign inversion, language and scale settings together with collections of
 * elements and dimensions.
 */
using System.Collections.Generic;

namespace Torrora.Platform.Models
{
    internal class Comment
    {
        public string Currency { get; set; }
        public bool? IsInverted { get; set; }
        public string Language { get; set; }
        public int? Scale { get; set; }
        public IEnumerable<Element> Elements { get; set; }
        public IEnumerable<Dimension> Dimensions { get; set; }
    }
}
