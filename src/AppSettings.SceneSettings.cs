/*
 * Stores scene build indices. The logo scene is fixed at index 0, while the main and banner
 * indices come from serialized fields that default to 1 and -1.
 */
using Mage;
using Mage.Effects;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

partial class AppSettings
{
    [Serializable]
    public class SceneSettings
    {
        [SerializeField, HideInInspector] private int _mainIndex = 1;
        /// <summary>
        /// The empty setter on bannerIndex ignores assignments, so only serialized data changes
        /// this value.
        /// </summary>
        [SerializeField, HideInInspector] private int _bannerIndex =  -1;
        [DisplayAsString] 
        [ShowInInspector]
        public int logoIndex { get { return 0; } }

        [ShowInInspector]
		public int mainIndex { get { return _mainIndex; } set { _mainIndex = value; }}

        [Title("It is index for scene with banner to Push-Cross Service", null, TitleAlignments.Left, true, true, HorizontalLine = false)]
        [ShowInInspector]
		public int bannerIndex { get { return _bannerIndex; } private set { }}

    #region Loading Specs

    #endregion Loading Specs
    }
}
