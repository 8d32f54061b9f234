/*
 * Supplies editor masks keyed by id and raises MaskChanged when they change.
 */
using System;
using System.Collections.Generic;

namespace Brinerix.Module
{
    public interface IMasksProvider
    {
        Dictionary<string, MaskInfo> Masks { get; }
        event EventHandler MaskChanged;
    }
}
