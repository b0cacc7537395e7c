/*
 * Turns pointer and Enter/Space key presses on an Avalonia element into two commands: one runs
 * when the press is released before a timer fires, the other runs when the timer fires while the
 * press is still held. Setting the enabled attached property to true creates a per-element
 * handler, stored in a weak table, which subscribes to the element's routed input events; setting
 * it to false unsubscribes the handler and drops it. Each press starts a new dispatcher timer
 * using the configured duration. Moving past the threshold, losing pointer capture or losing focus
 * cancels the press, so neither command runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace AceServe.Controls
{
    /// <summary>
    /// Attached property helper that enables Short and Long Press interactions for any control.
    /// <para>
    /// <b>Usage:</b>
    /// </para>
    /// <code>
    /// &lt;Button controls:PressHelper.IsEnabled="True"
    ///         controls:PressHelper.ShortPressCommand="{Binding MyCommand}"
    ///         controls:PressHelper.LongPressCommand="{Binding MyLongCommand}" /&gt;
    /// </code>
    /// <para>
    /// <b>Features:</b> Mouse/Touch/Keyboard support, configurable long-press duration and movement threshold.
    /// </para>
    /// </summary>
    public class PressHelper
    {
        /// <summary>
        /// Command executed on short press.
        /// </summary>
        public static readonly AttachedProperty<ICommand> ShortPressCommandProperty =
            AvaloniaProperty.RegisterAttached<PressHelper, Interactive, ICommand>("ShortPressCommand");

        /// <summary>
        /// Command executed on long press.
        /// </summary>
        public static readonly AttachedProperty<ICommand> LongPressCommandProperty =
            AvaloniaProperty.RegisterAttached<PressHelper, Interactive, ICommand>("LongPressCommand");

        /// <summary>
        /// Command parameter passed to commands.
        /// </summary>
        public static readonly AttachedProperty<object> CommandParameterProperty =
            AvaloniaProperty.RegisterAttached<PressHelper, Interactive, object>("CommandParameter");

        /// <summary>
        /// Duration in milliseconds for long press (default 500ms).
        /// </summary>
        public static readonly AttachedProperty<int> LongPressDurationProperty =
            AvaloniaProperty.RegisterAttached<PressHelper, Interactive, int>("LongPressDuration", 500);

        /// <summary>
        /// Maximum movement allowed before cancelling press (default 10px).
        /// </summary>
        public static readonly AttachedProperty<double> MovementThresholdProperty =
            AvaloniaProperty.RegisterAttached<PressHelper, Interactive, double>("MovementThreshold", 10);

        /// <summary>
        /// Attach to enable press handling.
        /// </summary>
        public static readonly AttachedProperty<bool> IsEnabledProperty =
            AvaloniaProperty.RegisterAttached<PressHelper, Interactive, bool>("IsEnabled");

        /// <summary>
        /// Static field initializers run before this body, so the property objects already exist
        /// here. The class handler makes every change of the enabled property, on any Interactive,
        /// call OnIsEnabledChanged.
        /// </summary>
        static PressHelper()
        {
            IsEnabledProperty.Changed.AddClassHandler<Interactive>(OnIsEnabledChanged);
        }

        /// <summary>
        /// These accessors read values at the moment they are called, so a rebound command or
        /// parameter takes effect on the next press that uses it.
        /// </summary>
        public static ICommand GetShortPressCommand(Interactive element) => element.GetValue(ShortPressCommandProperty);
        public static ICommand GetLongPressCommand(Interactive element) => element.GetValue(LongPressCommandProperty);
        public static object GetCommandParameter(Interactive element) => element.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(Interactive element, object value) => element.SetValue(CommandParameterProperty, value);
        public static int GetLongPressDuration(Interactive element) => element.GetValue(LongPressDurationProperty);
        public static void SetLongPressDuration(Interactive element, int value) => element.SetValue(LongPressDurationProperty, value);
        public static double GetMovementThreshold(Interactive element) => element.GetValue(MovementThresholdProperty);
        public static void SetMovementThreshold(Interactive element, double value) => element.SetValue(MovementThresholdProperty, value);
        public static void SetIsEnabled(Interactive element, bool value) => element.SetValue(IsEnabledProperty, value);

        /// <summary>
        /// Maps each enabled element to its handler, which holds the press state and keeps the
        /// event subscriptions reachable.
        /// </summary>
        private static readonly ConditionalWeakTable<Interactive, PressHandler> _handlers = new();

        private static void OnIsEnabledChanged(Interactive element, AvaloniaPropertyChangedEventArgs e)
        {
            // Only a bool new value is acted on; any other value leaves the element as it is.
            if (e.NewValue is bool enabled)
            {
                // Enabling an element that already has a handler is ignored, so handlers are never
                // attached twice. The table holds the element weakly, so an element that is dropped
                // while still enabled is freed with its handler.
                if (enabled && !_handlers.TryGetValue(element, out _))
                {
                    // The handler is stored before it subscribes, so the table entry exists by the
                    // time any input arrives.
                    var handler = new PressHandler(element);
                    _handlers.Add(element, handler);
                    handler.Attach();
                }
                else if (!enabled && _handlers.TryGetValue(element, out var handler))
                {
                    // Events are unsubscribed and the timer is stopped before the entry is
                    // removed, so nothing from this handler runs after disabling.
                    handler.Detach();
                    _handlers.Remove(element);
                }
            }
        }

        /// <summary>
        /// Holds the press state for one element and decides, from the event order, whether a press
        /// ends as short, long or cancelled.
        /// </summary>
        private class PressHandler
        {
            private readonly Interactive _element;
            /// <summary>
            /// Replaced on every press. The tick handler reads this field rather than a captured
            /// timer.
            /// </summary>
            private DispatcherTimer? _longPressTimer;
            /// <summary>
            /// Set when the timer fires, so the release that follows skips the short command.
            /// </summary>
            private bool _isLongPress;
            /// <summary>
            /// True from StartPress until EndPress or CancelPress; move and release handling depend
            /// on it.
            /// </summary>
            private bool _isPressed;
            /// <summary>
            /// Guards against key auto-repeat: repeated KeyDown events while the key is held do not
            /// restart the press.
            /// </summary>
            private bool _keyIsDown;
            private Point _pressStartPosition;
            private bool _hasMoved;

            public PressHandler(Interactive element) => _element = element;

            public void Attach()
            {
                // Registered for both tunnel and bubble phases. Because handledEventsToo is left
                // at its default, events already marked handled do not reach these handlers.
                _element.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
                _element.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
                _element.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
                _element.AddHandler(InputElement.PointerCaptureLostEvent, OnPointerCaptureLost, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
                _element.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
                _element.AddHandler(InputElement.KeyUpEvent, OnKeyUp, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);

                // Making the control focusable lets it receive the Enter/Space key events. The
                // LostFocus subscription cancels a press when focus moves away.
                if (_element is Control control)
                {
                    control.Focusable = true;
                    control.LostFocus += OnLostFocus;
                }
            }

            public void Detach()
            {
                _element.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
                _element.RemoveHandler(InputElement.PointerReleasedEvent, OnPointerReleased);
                _element.RemoveHandler(InputElement.PointerMovedEvent, OnPointerMoved);
                _element.RemoveHandler(InputElement.PointerCaptureLostEvent, OnPointerCaptureLost);
                _element.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
                _element.RemoveHandler(InputElement.KeyUpEvent, OnKeyUp);

                if (_element is Control control)
                {
                    control.LostFocus -= OnLostFocus;
                }

                // Stops a pending tick so the long command cannot fire after the element is
                // disabled.
                _longPressTimer?.Stop();
            }

            private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
            {
                var point = e.GetCurrentPoint(_element);
                var props = point.Properties;

                // Only the left mouse button or a touch starts a press; other buttons leave the
                // state unchanged.
                if (props.IsLeftButtonPressed || e.Pointer.Type == PointerType.Touch)
                {
                    // The position is taken relative to the element, so the movement check below
                    // measures distance in the element's coordinates.
                    _pressStartPosition = e.GetPosition(_element);
                    _hasMoved = false;
                    StartPress();
                }
            }

            private void OnPointerMoved(object? sender, PointerEventArgs e)
            {
                if (_isPressed && !_hasMoved)
                {
                    var currentPosition = e.GetPosition(_element);
                    var deltaX = currentPosition.X - _pressStartPosition.X;
                    var deltaY = currentPosition.Y - _pressStartPosition.Y;
                    // Straight-line distance from the start point. For example, a move of 6 right
                    // and 8 down gives 10.
                    var movement = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    var threshold = GetMovementThreshold(_element);

                    // The comparison is strictly greater than. With the default of 10, the 10-unit
                    // move above keeps the press, and an 11-unit move cancels it.
                    if (movement > threshold)
                    {
                        _hasMoved = true;
                        // CancelPress clears _isPressed and also resets _hasMoved. Later moves are
                        // then ignored, and the release takes the cancel branch.
                        CancelPress();
                    }
                }
            }

            private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
            {
                if (_isPressed && !_hasMoved)
                {
                    EndPress();
                    // Marking the release as handled hides it from handlers that skip handled
                    // events, such as the default click handling of a control further along the
                    // route.
                    e.Handled = true;
                }
                else
                {
                    // The release still resets the state when the press was already cancelled or
                    // never started.
                    CancelPress();
                }
            }

            /// <summary>
            /// Capture loss ends the press without running either command.
            /// </summary>
            private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e) => CancelPress();

            private void OnKeyDown(object? sender, KeyEventArgs e)
            {
                // Only the first KeyDown of a held Enter or Space starts a press. Marking it
                // handled keeps other handlers that skip handled events from reacting to the same
                // key.
                if ((e.Key == Key.Enter || e.Key == Key.Space) && !_keyIsDown)
                {
                    _keyIsDown = true;
                    _hasMoved = false;
                    StartPress();
                    e.Handled = true;
                }
            }

            private void OnKeyUp(object? sender, KeyEventArgs e)
            {
                // A KeyUp ends the press only if a KeyDown started it. After a long press fired,
                // EndPress just resets the state.
                if ((e.Key == Key.Enter || e.Key == Key.Space) && _keyIsDown)
                {
                    _keyIsDown = false;
                    if (_isPressed)
                    {
                        EndPress();
                        e.Handled = true;
                    }
                }
            }

            private void OnLostFocus(object? sender, RoutedEventArgs e)
            {
                CancelPress();
                // Clearing the key flag lets the next KeyDown start a press even if the KeyUp went
                // to another element.
                _keyIsDown = false;
            }

            private void StartPress()
            {
                _isPressed = true;
                _isLongPress = false;
                // The duration is read once per press, so changing it mid-press does not affect
                // the running timer. With the default value, the long command fires 500 ms after
                // the press starts.
                var duration = GetLongPressDuration(_element);
                // The earlier timer is stopped before the field is replaced, so a tick left over
                // from a previous press cannot fire a long press.
                _longPressTimer?.Stop();
                _longPressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(duration) };
                _longPressTimer.Tick += (s, e) =>
                {
                    // Stopping on the first tick makes the timer fire once. _isPressed stays true
                    // until the release or a cancel.
                    _longPressTimer?.Stop();
                    if (!_hasMoved)
                    {
                        // The flag is set before the command runs, so a release during or after
                        // the command does not also run the short command.
                        _isLongPress = true;
                        ExecuteLongPress();
                    }
                };
                _longPressTimer.Start();
            }

            private void EndPress()
            {
                _longPressTimer?.Stop();
                // The short command needs an active press that neither turned long nor moved past
                // the threshold. All three flags are reset afterwards either way.
                if (_isPressed && !_isLongPress && !_hasMoved)
                    ExecuteShortPress();
                _isPressed = false;
                _isLongPress = false;
                _hasMoved = false;
            }

            /// <summary>
            /// Resets to idle without running a command and stops any pending long-press tick.
            /// </summary>
            private void CancelPress()
            {
                _longPressTimer?.Stop();
                _isPressed = false;
                _isLongPress = false;
                _hasMoved = false;
            }

            private void ExecuteShortPress()
            {
                var command = GetShortPressCommand(_element);
                var parameter = GetCommandParameter(_element);
                // A missing command, or one whose CanExecute returns false for the current
                // parameter, is skipped without error.
                if (command?.CanExecute(parameter) == true)
                    command.Execute(parameter);
            }

            private void ExecuteLongPress()
            {
                // Uses the same shared parameter property as the short command.
                var command = GetLongPressCommand(_element);
                var parameter = GetCommandParameter(_element);
                if (command?.CanExecute(parameter) == true)
                    command.Execute(parameter);
            }
        }
    }
}
