/*
 * Keeps idle crew wandering: each crewman is sent to a random part reachable from the part they
 * stand on, and searches start from a randomly picked crewman's part.
 */
using Halfling;
using Halfling.Geometry;
using ZennoVik.Ships.Parts;
using System.Collections.Generic;

namespace ZennoVik.Ships.Crew.Jobs
{
	/// <summary>
	/// Distracts idle crewman by walking them around at random.
	/// </summary>
	class RandomDestinationJob : Job
	{
		public override float AssignPriority
		{
			// The lowest float, so this job ranks below any job with a higher priority.
			get { return float.MinValue; }
		}

		public override int DesiredCrew
		{
			get { return Ship.Crew.Count > 0 ? base.DesiredCrew : 0; }
		}

		private readonly List<Part> _tempPartsList = new List<Part>();

		public RandomDestinationJob() : base(int.MaxValue)
		{

		}

		public override Destination? GetDestination(Crewman crewman)
		{
			var destinationPart = crewman.CurrentPart;
			if (destinationPart == null)
				return null;
			
			// The reused list is filled per call and cleared after the pick, so results never
			// carry over; an empty search returns with nothing to clear.
			_tempPartsList.AddRange(Ship.PathContiguity.SearchPartsFrom(destinationPart, int.MaxValue));
			if (_tempPartsList.Count == 0)
				return null;
			destinationPart = App.Rand.SelectElement(_tempPartsList);
			_tempPartsList.Clear();
			return destinationPart.Rect;
		}

		public override IntRect? GetSearchOrigin()
		{
			if (Ship.Crew.Count > 0)
			{
				var crewVictimIndex = App.Rand.Int32(0, Ship.Crew.Count - 1);
				var crewVictim = Ship.Crew[crewVictimIndex];
				if (crewVictim.CurrentPart != null)
					return crewVictim.CurrentPart.Rect;
			}
			// Reached when the ship has no crew or the picked crewman stands on no part.
			return IntRect.Zero;
		}
	}
}
