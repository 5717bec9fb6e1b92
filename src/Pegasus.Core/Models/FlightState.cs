/*
 * Holds the running state of one flight and schedules deferred events on a processing clock. Two
 * separate elapsed-time trackers built from the same TimeProvider measure processing time and
 * flight time, each started, stopped and initialized through its own methods. AddEvent queues an
 * event type due a given span after the current processing time, and GetEvent hands back due
 * events one per call, with a lookup keeping only the latest scheduling of each type live.
 */
namespace Seltera.Pegasus.Models;

using Enums;
using FlightEvents;
using Helpers;
using System.Collections.Concurrent;

public class FlightState
{
	private readonly ElapsedTimeTracker flightProcessingTime;

	/// <summary>
	/// Ordered by absolute due time on the processing clock; may still hold stale elements for
	/// types that were rescheduled.
	/// </summary>
	private readonly PriorityQueue<PriorityQueueElement, TimeSpan> flightProcessingEvents;
	/// <summary>
	/// Maps each event type to its most recently scheduled element; only the element found here
	/// counts as live when dequeued.
	/// </summary>
	private readonly Dictionary<ScheduledEventType, PriorityQueueElement> validElementLookup;

	public bool IsInitialized { get; private set; }

	public bool IsConnectionLost { get; set; }

	public SlidingWindowFlightData FlightData { get; }

	public bool IsManualResumeRequired { get; set; }

	private readonly ElapsedTimeTracker flightTime;

	public FlightState(TimeProvider timeProvider)
	{
		this.flightProcessingTime = new ElapsedTimeTracker(timeProvider);
		this.flightProcessingEvents = new PriorityQueue<PriorityQueueElement, TimeSpan>();
		this.flightTime = new ElapsedTimeTracker(timeProvider);
		this.validElementLookup = new Dictionary<ScheduledEventType, PriorityQueueElement>();
		// A new state starts in NotStarted with a sim rate of 1 and both sliding windows spanning
		// ten minutes.
		this.FlightPhase = FlightPhase.NotStarted;
		Events = [];
		this.CurrentSimRate = 1;

		this.FlightData = new SlidingWindowFlightData(TimeSpan.FromMinutes(10));
		this.IndicatedAltitudeStatistics = new SlidingWindowStatistics(TimeSpan.FromMinutes(10));
	}

	public void AddEvent(ScheduledEventType eventType, TimeSpan triggerTime)
	{
		// The cast picks the single-event overload, since a bare null would match both nullable
		// overloads.
		this.AddEvent(eventType, (FlightEvent?)null, triggerTime);
	}

	public void AddEvent(ScheduledEventType eventType, FlightEvent? flightEvent, TimeSpan triggerTime)
	{
		var element = new PriorityQueueElement { EventType = eventType, FlightEvents = flightEvent == null ? null : [flightEvent] };

		// Remove before Add replaces any earlier entry, since Dictionary.Add throws on a duplicate
		// key; the earlier queued element becomes stale.
		this.validElementLookup.Remove(eventType);
		this.validElementLookup.Add(eventType, element);
		// Example: at an elapsed 2 s, a trigger time of 10 s gives a due time of 12 s.
		this.flightProcessingEvents.Enqueue(element, this.flightProcessingTime.Elapsed + triggerTime);
	}

	public void AddEvent(ScheduledEventType eventType, List<FlightEvent>? flightEvents, TimeSpan triggerTime)
	{
		var element = new PriorityQueueElement { EventType = eventType, FlightEvents = flightEvents};

		this.validElementLookup.Remove(eventType);
		this.validElementLookup.Add(eventType, element);
		this.flightProcessingEvents.Enqueue(element, this.flightProcessingTime.Elapsed + triggerTime);
	}

	public (ScheduledEventType Type, List<FlightEvent>? FlightEvents)? GetEvent()
	{
		// Strict less-than, so an event due exactly at the current elapsed time waits for a later
		// call; at most one event is returned per call.
		while(this.flightProcessingEvents.TryPeek(out _, out var time) && time < this.flightProcessingTime.Elapsed)
		{
			var dequeuedElement = this.flightProcessingEvents.Dequeue();
			this.validElementLookup.TryGetValue(dequeuedElement.EventType, out var existingElement);

			// Reference comparison, since PriorityQueueElement does not override equality.
			// Example: type A scheduled for 5 s, then rescheduled for 12 s; at 6 s the 5 s element
			// is dropped here and calls yield null until 12 s passes.
			if (existingElement == dequeuedElement)
			{
				this.validElementLookup.Remove(dequeuedElement.EventType);

				return (dequeuedElement.EventType, dequeuedElement.FlightEvents) ;
			}
		}

		// Null means nothing live is due yet.
		return null;
	}

	public TimeSpan FlightProcessingTime => flightProcessingTime.Elapsed;

	private class PriorityQueueElement
	{
		public required ScheduledEventType EventType { get; init; }
		public List<FlightEvent>? FlightEvents { get; init; }
	}

	public TimeSpan FlightTime => this.flightTime.Elapsed;
	public FlightPhase FlightPhase { get; set; }
	public FlightData? CurrentFlightData { get; set; }
	public AircraftInfo? CurrentAircraft { get; set; }
	public double? AircraftGroundOffset { get; set; }
	public string? DepartureStand { get; set; }
	public ConcurrentQueue<FlightEvent> Events { get; }
	public double? DistanceFromDeparture { get; set; }
	public double? DistanceToDestination { get; set; }
	public TimeSpan? TimeToDestination { get; set; }
	public double? TakeOffRotationMaxPitch { get; set; }
	public double? CurrentMaxTaxiOverspeed { get; set; }
	public bool InhibitTaxiOverspeedOnTaxiIn { get; set; }
	public int? CurrentCruiseAltitude { get; set; }
	public bool WasInCruiseAlready { get; set; }
	public int? CurrentMaxClimbAltitude { get; set; }
	public int? CurrentMinDescentAltitude { get; set; }
	public TimeSpan? GoAroundStart { get; set; }
	public (double Latitude, double Longitude)? TouchDownPosition { get; set; }
	public double? LandingTrueBearing { get; set; }
	public double? LandingRate { get; set; }
	public double? LandingGLoad { get; set; }
	public bool IsAirborneAfterTouchdown { get; set; }
	public decimal CurrentSimRate { get; set; }
	public SlidingWindowStatistics IndicatedAltitudeStatistics { get; }


	/// <summary>
	/// Chooses Restart when running and Reset otherwise; unlike InitializeProcessingTime it leaves
	/// IsInitialized untouched.
	/// </summary>
	public void InitializeFlightTime(bool isRunning)
	{
		if (isRunning)
		{
			this.flightTime.Restart();
		}
		else
		{
			this.flightTime.Reset();
		}
	}

	public void StartFlightTime() => this.flightTime.Start();
	public void StopFlightTime() => this.flightTime.Stop();

	public void InitializeProcessingTime(bool isRunning)
	{
		if (isRunning)
		{
			this.flightProcessingTime.Restart();
		}
		else
		{
			this.flightProcessingTime.Reset();
		}

		// IsInitialized turns true only here and is never set back to false in this class.
		this.IsInitialized = true;
	}

	public void StartProcessingTime() => this.flightProcessingTime.Start();
	public void StopProcessingTime() => this.flightProcessingTime.Stop();

	public bool IsFlightProcessingTimeRunning => this.flightProcessingTime.IsRunning;
	public bool IsFlightTimeRunning => this.flightTime.IsRunning;
}
