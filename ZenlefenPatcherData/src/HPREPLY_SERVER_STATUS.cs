using System;
using System.Collections.Generic;

namespace Zenlefen.Patcher.Data
{
    /// <summary>
    /// Status is not set here, so a new reply holds null until it is assigned.
    /// </summary>
    [Serializable]
    public class HPREPLY_SERVER_STATUS
    {
        // the current state per product
        public Dictionary<int, Product.SERVER_STATUS> Status;
    }
}
