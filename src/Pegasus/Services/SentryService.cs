/*
 * Feeds user, airline and aircraft information to Sentry and maps simulator enum values to
 * readable names. ConfigureScope(User, Pilot) sets the scope to one of three states. With no user,
 * the scope user is cleared. With a user but no pilot, only the user is set. With both, the
 * airline tags are added as well. A separate overload sets only an email, and ReportAircraftData
 * sends an informational message carrying the given tags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sentry;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

public class SentryService : ISentryService
{
    public void ConfigureScope(User? user, Pilot? pilot)
    {
        // Passing a null user clears the identity and both airline tags, so events sent after a
        // logout carry no leftover user or airline.
        if (user == null)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser();
                scope.UnsetTag("airline");
                scope.UnsetTag("airline.id");
            });
        }
        else if (pilot == null)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                // Emails are lower-cased so the same address in different casing is reported as
                // one user.
                scope.User = new SentryUser
                {
                    Email = user.Email.ToLowerInvariant()
                };
                scope.User.Other.Add("name", user.FirstName + " " + user.LastName);
                // The airline tags are removed here too, so a user who has no pilot does not
                // inherit an airline from an earlier session.
                scope.UnsetTag("airline");
                scope.UnsetTag("airline.id");
            });
        }
        else
        {
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser
                {
                    Email = user.Email.ToLowerInvariant()
                };
                scope.User.Other.Add("name", user.FirstName + " " + user.LastName);
                scope.SetTag("airline", pilot.Airline.Name);
                scope.SetTag("airline.id", pilot.Airline.Id.ToString());
            });
        }
    }

    /// <summary>
    /// Sets only the email, replacing the whole scope user, so any name set earlier is dropped.
    /// </summary>
    public void ConfigureScope(string email)
    {
        SentrySdk.ConfigureScope(scope =>
        {
            scope.User = new SentryUser
            {
                Email = email.ToLowerInvariant()
            };
        });
    }

    public void ReportAircraftData(List<(string Name, string Value)> tags)
    {
        // Nothing is sent while a debugger is attached, so development sessions do not report
        // aircraft data.
        if (Debugger.IsAttached)
        {
            return;
        }

        SentrySdk.CaptureMessage("Aircraft Data", scope =>
        {
            foreach (var tag in tags)
            {
                // Tags with a null or empty value are skipped, so they are left out of the report
                // instead of being sent blank.
                if (!string.IsNullOrEmpty(tag.Value))
                {
                    scope.SetTag(tag.Name, tag.Value);
                }
            }
        }, SentryLevel.Info);
    }

    public string GetSimulatorName(FlightSimulator flightSimulator)
    {
        // Every enum value has a display name; any other value, such as an integer cast to the
        // enum, throws ArgumentOutOfRangeException.
        return flightSimulator switch
        {
            FlightSimulator.Unknown => "Unknown",
            FlightSimulator.MicrosoftFlightSimulator2004 => "Microsoft Flight Simulator 2004",
            FlightSimulator.MicrosoftFlightSimulatorXRtm => "Microsoft Flight Simulator X RTM",
            FlightSimulator.MicrosoftFlightSimulatorXSp1 => "Microsoft Flight Simulator X SP1",
            FlightSimulator.MicrosoftFlightSimulatorXSp2 => "Microsoft Flight Simulator X SP2",
            FlightSimulator.MicrosoftFlightSimulatorXAccelerationPack => "Microsoft Flight Simulator X Acceleration Pack",
            FlightSimulator.MicrosoftFlightSimulatorXSteamEdition => "Microsoft Flight Simulator X Steam Edition",
            FlightSimulator.MicrosoftFlightSimulator2020 => "Microsoft Flight Simulator 2020",
            FlightSimulator.MicrosoftFlightSimulator2024 => "Microsoft Flight Simulator 2024",
            FlightSimulator.Prepar3Dv1 => "Prepar3D v1",
            FlightSimulator.Prepar3Dv2 => "Prepar3D v2",
            FlightSimulator.Prepar3Dv3 => "Prepar3D v3",
            FlightSimulator.Prepar3Dv4 => "Prepar3D v4",
            FlightSimulator.Prepar3Dv5 => "Prepar3D v5",
            FlightSimulator.Prepar3Dv6 => "Prepar3D v6",
            FlightSimulator.XPlane10 => "X-Plane 10",
            FlightSimulator.XPlane11 => "X-Plane 11",
            FlightSimulator.XPlane12 => "X-Plane 12",
            _ => throw new ArgumentOutOfRangeException(nameof(flightSimulator), flightSimulator, "Unknown simulator")
        };
    }
}
