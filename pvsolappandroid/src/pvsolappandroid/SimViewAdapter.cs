/*
 * Turns a simulation result into rows of label, value and unit for a list view. SimAdapter builds
 * its rows once, in its constructor: irradiation, irradiation on the tilted plane, feed-in and
 * performance ratio, each read from the SimResult. SimViewAdapter then serves those rows by
 * position and takes its row count from that list.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

using PVSOLAppLib.Simulation;

namespace pvsolappandroid
{
	class SimViewAdapter : BaseAdapter {
		private const int POSITION_IRRADIATION = 0;
		private const int POSITION_FEED_IN = 1;
		private const int POSITION_LOCATION_NAME = 2;
		
		private SimAdapter _simAdapter;
		private Context _context;
		private LayoutInflater _inflater;
		private int _resource;

		public SimViewAdapter(Context context, SimAdapter simAdapter) {
			_context = context;
			_simAdapter = simAdapter;
			_inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			_resource = Resource.Layout.Result_List_Item;
		}

		public override Java.Lang.Object GetItem(int position) {
			return null;
		}

		public override long GetItemId(int position) {
			return 0;
		}

		/// <summary>
		/// Inflates a new row on each call without reusing convertView, then fills the three text
		/// views from the tuple at the same position.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent) {
			View simRow = _inflater.Inflate(_resource, parent, false);

			TextView resultType = simRow.FindViewById<TextView>(Resource.Id.result_type);
			TextView resultValue = simRow.FindViewById<TextView>(Resource.Id.result_value);
			TextView resultUnit = simRow.FindViewById<TextView>(Resource.Id.result_unit);

			Tuple<string, string, string> row = _simAdapter[position];
			resultType.Text = row.Item1;
			resultValue.Text = row.Item2;
			resultUnit.Text = row.Item3;
			return simRow;
		}

		/// <summary>
		/// The count comes straight from SimAdapter, which holds four rows after construction.
		/// </summary>
		public override int Count {
			get { return _simAdapter.Count; }
		}
	}

	public class SimAdapter: List<Tuple<string, string, string>> {
		private SimResult _sim;

		public SimAdapter(Context context, SimResult sim) {
			this._sim = sim;
			
			Add (Tuple.Create (context.GetString (Resource.String.irradiation), _sim.Irradiation.ToString(), context.GetString (Resource.String.kWhA)));
			Add (Tuple.Create (context.GetString (Resource.String.irradiationOnTilt), _sim.IrradiationOut.ToString(), context.GetString (Resource.String.kWhA)));
			Add (Tuple.Create (context.GetString (Resource.String.feedIn), _sim.FeedIn.ToString(), context.GetString (Resource.String.kWhA)));
			// Unlike the rows above, this label and unit are literal text and not localized
			// resources.
			Add (Tuple.Create ("Performance Ratio", _sim.PerformanceRatio.ToString(), "%"));
		}
	}
}
