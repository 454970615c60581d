/*
 * Holds one banner's image link, the kind of extra attached to it and that extra's data; for
 * PetAnimation the loaders read Data as a string pet id.
 */
using UnityEngine;

public class BannerData
{
		public enum EAddon
		{
				None,
				PetAnimation,
				RewardIcon
		}

		private EAddon _addonType;
		private string _bannerLink;
		private object _data;
		public EAddon AddonType
		{
				set{ _addonType = value; }
				get{ return _addonType; }
		}
		public string BannerLink
		{
				set{ _bannerLink = value; }
				get{ return _bannerLink; }
		}
		public object Data
		{
				set{ _data = value; }
				get{ return _data; }
		}
}
