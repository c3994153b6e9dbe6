/*
 * Holds one audiogram preset: a pair of audiograms, a display text, a preset type key and a
 * favorite flag. All four are set once in the constructor and are only exposed through read-only
 * properties. Equality and hashing both use the key alone, so two presets with the same key but
 * different audiograms or text compare equal and occupy one slot in a hash set or dictionary.
 * ToString returns the display text, so list controls that call it show that text.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Preferences;
using System;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Undo;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.MVC
{
    public class AudiogramPreset
    {
        #region Fields
        private Pair<IAudiogram> _audiograms;
        private string _translatedDescription;
        private AudiogramPresetType _key;
        private bool _userFavorite;
        #endregion // Fields

        #region Ctor
        public AudiogramPreset(string translatedDescription, Pair<IAudiogram> audiograms, AudiogramPresetType key, bool userFavorite)
        {
            _translatedDescription = translatedDescription;
            _audiograms = audiograms;
            _key = key;
            _userFavorite = userFavorite;
        } // ctor
        #endregion // Ctor

        #region Methods
        public Pair<IAudiogram> Audiograms
        {
            get { return _audiograms; }
        } // Audiograms

        public string TranslatedDescription
        {
            get { return _translatedDescription; }
        } // TranslatedDescription

        public AudiogramPresetType Key
        {
            get { return _key; }
        } // Key

        public bool UserFavorite
        {
            get { return _userFavorite; }
        } // UserFavorite

        public override string ToString()
        {
            return TranslatedDescription;
        } // ToString

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        } // GetHashCode

        public override bool Equals(object obj)
        {
            // A non-preset argument, including null, falls back to object equality, which cannot
            // match this preset, so the result is false.
            if (obj is AudiogramPreset)
            {
                return ((obj as AudiogramPreset).Key == this.Key);
            }
            else
            {
                return base.Equals(obj);
            }
        } // Equals
        #endregion // Methods
    }
}
