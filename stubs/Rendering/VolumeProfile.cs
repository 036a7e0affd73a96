// Stand-in for URP's VolumeProfile: the list of volume components a Volume holds.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }

        public T Add<T>() where T : VolumeComponent
        {
            // A type already present is added again here, whereas URP's Add throws.
            var component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        public void Remove(Type type)
        {
            components.RemoveAll(c => c.GetType() == type);
        }
    }
}
