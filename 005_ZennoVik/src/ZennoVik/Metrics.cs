using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Halfling.Logging;
using ZennoVik.Game;
using ZennoVik.Ships;

namespace ZennoVik
{
	/// <summary>
	/// Records gameplay events (app loaded, games saved and loaded, ships built, errors ...) with their properties.
	/// Events are only recorded while <see cref="Settings.EnableMetrics"/> is on; they go to the game log as one line each.
	/// </summary>
	internal static class Metrics
	{
		#region Fields

		private static readonly object s_lock = new object();
		private static readonly List<string> s_recorded = new List<string>();

		#endregion

		#region Properties

		/// <summary>
		/// The events recorded since the app started, in order, as logged.
		/// </summary>
		public static IReadOnlyList<string> Recorded
		{
			get
			{
				lock (s_lock) return s_recorded.ToArray();
			}
		}

		#endregion

		#region Events

		public static void OnAppLoaded()
		{
			Record("app_loaded", new Dictionary<string, object>
			{
				["version"] = Versions.GameVersion,
				["os"] = Environment.OSVersion.ToString(),
			});
		}

		public static void OnSettingsChanged()
		{
			Record("settings_changed", null);
		}

		/// <summary>
		/// Called when the player turns metrics off: this last event is recorded regardless of the setting.
		/// </summary>
		public static void OnMetricsDisabled()
		{
			Record("metrics_disabled", null, true);
		}

		public static void OnGamePushed(GameRoot game)
		{
			Record("game_started", GameProperties(game));
		}

		public static void OnGamePopped(GameRoot game)
		{
			Record("game_ended", GameProperties(game));
		}

		public static void OnGameSaved(GameRoot game, string saveType)
		{
			var properties = GameProperties(game);
			properties["save_type"] = saveType;
			Record("game_saved", properties);
		}

		public static void OnGameLoaded(GameRoot game, string loadType)
		{
			var properties = GameProperties(game);
			properties["load_type"] = loadType;
			Record("game_loaded", properties);
		}

		public static void OnLoadGameError(string path, Exception ex)
		{
			Record("load_game_error", new Dictionary<string, object> { ["path"] = path, ["error"] = ex?.Message });
		}

		public static void OnLoadShipError(string path, Exception ex)
		{
			Record("load_ship_error", new Dictionary<string, object> { ["path"] = path, ["error"] = ex?.Message });
		}

		public static void OnBountyCompleted(GameRoot game, object bounty)
		{
			var properties = GameProperties(game);
			properties["bounty"] = bounty;
			Record("bounty_completed", properties);
		}

		public static void OnShipConstruction(Ship ship, BillOfSale billOfSale, ConstructionFlags flags)
		{
			var properties = new Dictionary<string, object>();
			AddShipInfo(ship, properties, "ship");
			properties["flags"] = flags;
			if (billOfSale != null)
			{
				properties["crew_hired"] = billOfSale.CrewHireCost.Count;
				properties["crew_fired"] = billOfSale.CrewFireRefund.Count;
				foreach (var cost in billOfSale.ConstructionCosts)
				{
					properties["cost_" + cost.Key] = cost.Value.TotalMoney;
				}
			}
			Record("ship_construction", properties);
		}

		/// <summary>
		/// Adds a ship's facts to a property set, under keys that start with the given prefix.
		/// </summary>
		public static void AddShipInfo(Ship ship, IDictionary<string, object> properties, string prefix)
		{
			if (properties == null) throw new ArgumentNullException(nameof(properties));
			if (ship == null)
			{
				properties[prefix] = null;
				return;
			}
			properties[prefix + "_parts"] = ship.Parts.Count;
			properties[prefix + "_value"] = ship.TotalPhysicalValue;
		}

		#endregion

		#region Private Methods

		private static Dictionary<string, object> GameProperties(GameRoot game)
		{
			var properties = new Dictionary<string, object>();
			properties["mode"] = game?.Mode?.GetType().Name;
			return properties;
		}

		private static void Record(string eventName, IDictionary<string, object> properties, bool evenIfDisabled = false)
		{
			if (!evenIfDisabled && !Settings.EnableMetrics) return;

			var line = new StringBuilder("Metrics: ").Append(eventName);
			if (properties != null)
			{
				foreach (var kv in properties)
				{
					line.Append(' ').Append(kv.Key).Append('=')
						.Append(Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
				}
			}
			string text = line.ToString();
			lock (s_lock) s_recorded.Add(text);
			Logger.Log(text);
		}

		#endregion
	}
}
