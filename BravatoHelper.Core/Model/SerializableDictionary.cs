using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BravatoHelper.Core.Model
{
    /// <summary>
    /// A dictionary that can be serialized, the result of a service between plug-ins.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SerializableDictionary()
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
