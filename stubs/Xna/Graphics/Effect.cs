// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A shader effect: named parameters that keep their last value, one technique with one pass.
    /// No shader file is read.
    /// </summary>
    public class Effect : IDisposable
    {
        /// <summary>Makes an effect with its single technique.</summary>
        internal Effect(string name)
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection(new EffectTechnique(name));
            CurrentTechnique = Techniques[0];
        }

        /// <summary>The parameters by name; any name gives a parameter, made on first use.</summary>
        public EffectParameterCollection Parameters { get; private set; }

        /// <summary>The techniques (one).</summary>
        public EffectTechniqueCollection Techniques { get; private set; }

        /// <summary>The technique in use.</summary>
        public EffectTechnique CurrentTechnique { get; set; }

        /// <summary>Starts using the effect.</summary>
        public void Begin()
        {
        }

        /// <summary>Stops using the effect.</summary>
        public void End()
        {
        }

        /// <summary>Sends changed parameters to an active pass (nothing to send here).</summary>
        public void CommitChanges()
        {
        }

        /// <summary>Releases the effect.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A named effect parameter holding the last value set.
    /// </summary>
    public class EffectParameter
    {
        private object value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        /// <summary>The parameter's name.</summary>
        public string Name { get; private set; }

        /// <summary>Sets a bool.</summary>
        public void SetValue(bool value) { this.value = value; }

        /// <summary>Sets an int.</summary>
        public void SetValue(int value) { this.value = value; }

        /// <summary>Sets a float.</summary>
        public void SetValue(float value) { this.value = value; }

        /// <summary>Sets a 2-vector.</summary>
        public void SetValue(Vector2 value) { this.value = value; }

        /// <summary>Sets a 3-vector.</summary>
        public void SetValue(Vector3 value) { this.value = value; }

        /// <summary>Sets a 4-vector.</summary>
        public void SetValue(Vector4 value) { this.value = value; }

        /// <summary>Sets a matrix.</summary>
        public void SetValue(Matrix value) { this.value = value; }

        /// <summary>Sets a texture.</summary>
        public void SetValue(Texture value) { this.value = value; }

        /// <summary>The bool last set (false if none).</summary>
        public bool GetValueBoolean() { return value is bool ? (bool)value : false; }

        /// <summary>The 3-vector last set (zero if none).</summary>
        public Vector3 GetValueVector3() { return value is Vector3 ? (Vector3)value : Vector3.Zero; }

        /// <summary>The 4-vector last set (zero if none).</summary>
        public Vector4 GetValueVector4() { return value is Vector4 ? (Vector4)value : new Vector4(); }
    }

    /// <summary>The parameters of an effect, by name.</summary>
    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        /// <summary>The parameter of a name, made on first use.</summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                {
                    parameter = new EffectParameter(name);
                    parameters.Add(name, parameter);
                }
                return parameter;
            }
        }
    }

    /// <summary>A technique with one pass.</summary>
    public class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            Passes = new EffectPassCollection(new EffectPass());
        }

        /// <summary>The technique's name.</summary>
        public string Name { get; private set; }

        /// <summary>The passes (one).</summary>
        public EffectPassCollection Passes { get; private set; }
    }

    /// <summary>The techniques of an effect.</summary>
    public class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly EffectTechnique technique;

        internal EffectTechniqueCollection(EffectTechnique technique)
        {
            this.technique = technique;
        }

        /// <summary>The technique at an index (only 0).</summary>
        public EffectTechnique this[int index]
        {
            get { return index == 0 ? technique : null; }
        }

        /// <summary>The technique of a name; the single technique answers to any name.</summary>
        public EffectTechnique this[string name]
        {
            get { return technique; }
        }

        /// <summary>Enumerates the techniques.</summary>
        public IEnumerator<EffectTechnique> GetEnumerator()
        {
            yield return technique;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A pass of a technique.</summary>
    public class EffectPass
    {
        /// <summary>Starts the pass.</summary>
        public void Begin()
        {
        }

        /// <summary>Ends the pass.</summary>
        public void End()
        {
        }
    }

    /// <summary>The passes of a technique.</summary>
    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly EffectPass pass;

        internal EffectPassCollection(EffectPass pass)
        {
            this.pass = pass;
        }

        /// <summary>The number of passes (one).</summary>
        public int Count
        {
            get { return 1; }
        }

        /// <summary>The pass at an index (only 0).</summary>
        public EffectPass this[int index]
        {
            get { return index == 0 ? pass : null; }
        }

        /// <summary>Enumerates the passes.</summary>
        public IEnumerator<EffectPass> GetEnumerator()
        {
            yield return pass;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
