/*
 * Map overlay that holds one marker: the constructor stores the item, anchors the icon at its
 * bottom centre, then calls Populate, which reads Size and CreateItem.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Graphics.Drawables;
using Android.GoogleMaps;

using Java.Lang;

namespace pvsolappandroid {
	class SingleOverlayItem : ItemizedOverlay {
		private List<OverlayItem> _items;
		
		public SingleOverlayItem(Drawable icon, OverlayItem item) : base(icon) {
			_items = new List<OverlayItem>();
			_items.Add(item);
			BoundCenterBottom(icon);
			Populate();
		}
		
		protected override Object CreateItem(int i) {
			return _items[i];
		}

		public override int Size() {
			return _items.Count();
		}
	}
}
