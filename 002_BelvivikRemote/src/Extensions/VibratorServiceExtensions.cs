using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Belvivik.Remote.Commands;
using Belvivik.Utility.Services;
using Belvivik.Vibration;
using Belvivik.Vibration.Core;
using Belvivik.Vibration.Devices;

namespace Belvivik.Remote.Extensions {
    public static class VibratorServiceExtensions {
        /// <summary>
        /// Regulates the vibrator (main device) by the specified <see cref="VibratorCommand"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        public static void RegulateVibratorByRemoteCommand(this IVibratorService vibratorService, VibratorCommand command) {
            if (vibratorService == null) {
                throw new ArgumentNullException(nameof(vibratorService));
            }

            // A null action means the command matched no known shape and is ignored without error.
            Action? action = GenerateRegulationActionByCommandInput(command, vibratorService);
            if (action != null) {
                RegulateAndIgnoreIndexOutOfRange(action);
            }
        }

        /// <summary>
        /// Needed to also adapt the vibrations for motors from a controller's partner connection. in this case motors from the native device itself. <br/>
        /// This is for "virtual vibrations" that must be played on motors, which are not actually connected to the native device. Think of it as virtual devices mapped onto the native device.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        public static void RegulateControllerVibratorByRemoteCommand(this IVibratorService vibratorService, VibratorCommand command, int partnerMotorCount) {
            if (vibratorService == null) {
                throw new ArgumentNullException(nameof(vibratorService));
            }

            // Power on and off apply to the whole device, so they are never mirrored onto the
            // extra local motors.
            if (command == ChangedElementType.PowerSwitch) {
                return;
            }

            if (command.MotorIndex.HasValue) {
                // check for command.MotorIndex.Value + 1 == PartnerMotorCount => (motorIndex for the controller device).
                if (NeedsToRegulateOutOfReachMotors(partnerMotorCount, command.MotorIndex.Value, vibratorService)) {
                    // namely check vibratorService.Device.Motors.Count() > PartnerMotorCount
                    for (int i = partnerMotorCount; i < vibratorService.Device.Motors.Count(); i++) {
                        // set the overridenMotorIndex
                        Action? action = GenerateRegulationActionByCommandInput(command, vibratorService, i);
                        if (action != null) {
                            RegulateAndIgnoreIndexOutOfRange(action);
                        }
                    }
                }
            }
        }

        private static void RegulateAndIgnoreIndexOutOfRange(Action action) {
            try {
                action();
            } catch (IndexOutOfRangeException) {
                // should be ignored because of possible timing and cancelling issues. e.g. some patterns tells a motorIndex to start, which is removed the next moment.
            } catch(Exception e) {
                Application.Current?.Handler.MauiContext?.Services.GetService<ICrashlytics>()?.ReportNonFatalException(e);
            }
        }

        /// <summary>
        /// The partner count must equal motorIndex + 1, and the device must have more motors than
        /// the partner.
        /// </summary>
        private static bool NeedsToRegulateOutOfReachMotors([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] int? partnerMotorCount, int motorIndex, IVibratorService vibratorService) {
            if (partnerMotorCount.HasValue && motorIndex + 1 == partnerMotorCount && vibratorService.Device.Motors.Count() > partnerMotorCount.Value) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks run in order and the first match wins, so a Slider|Grid pattern is handled before
        /// the plain Slider and Grid cases. When set, overridenMotorIndex replaces the command's
        /// motor index.
        /// </summary>
        private static Action? GenerateRegulationActionByCommandInput(VibratorCommand command, IVibratorService vibratorService, int? overridenMotorIndex = null) {
            if (command == ChangedElementType.PowerSwitch) {
                // For PowerSwitch the value must be a bool; any other type throws an invalid cast
                // here.
                if (!(bool)command.Value) {
                    return () => vibratorService.Device.Stop();
                } else {
                    return () => vibratorService.Device.Start();
                }
            }

            if (command.HasFlag(ChangedElementType.Pattern) && command.Value is IList<IEnginePattern> patterns) {
                return () => vibratorService.Device.SetPattern(patterns);
            }

            if (command.HasFlag(ChangedElementType.Slider | ChangedElementType.Grid) && command.Value is IEnginePattern enginePattern) {
                if (command.MotorIndex.HasValue) {
                    return () => vibratorService.Device.SetPattern(enginePattern, overridenMotorIndex ?? command.MotorIndex.Value);
                }
            }

            if (command.HasFlag(ChangedElementType.Slider) && command.Value is MotorCommand motorCommand) {
                if (command.MotorIndex.HasValue && motorCommand.ValueIndex.HasValue) {
                    // Slider commands without the Amplitude flag set an interval; with the flag
                    // they set an amplitude. Both parse the value from its text form.
                    if (!command.HasFlag(ChangedElementType.Amplitude)) {
                        return () => vibratorService.Device.SetInterval(int.Parse($"{motorCommand.Value}"), overridenMotorIndex ?? command.MotorIndex.Value, motorCommand.ValueIndex.Value);
                    } else {
                        return () => vibratorService.Device.SetAmplitude(int.Parse($"{motorCommand.Value}"), overridenMotorIndex ?? command.MotorIndex.Value, motorCommand.ValueIndex.Value);
                    }
                }
            }

            if (command == ChangedElementType.Grid && command.Value is MotorCommand gridMotorCommand) {
                if (command.MotorIndex.HasValue && gridMotorCommand.ValueIndex.HasValue) {
                    return () => vibratorService.Device.SetPattern(gridMotorCommand.Value, overridenMotorIndex ?? command.MotorIndex.Value, gridMotorCommand.ValueIndex.Value);
                }
            }

            if (command == ChangedElementType.Grid && command.Value is IEnginePattern singlePattern) {
                if (command.MotorIndex.HasValue) {
                    return () => vibratorService.Device.SetPattern(singlePattern, overridenMotorIndex ?? command.MotorIndex.Value);
                }
            }

            return null;
        }
    }
}
