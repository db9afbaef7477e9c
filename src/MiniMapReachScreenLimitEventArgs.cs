/*
 * Carries no data; its type alone marks the event it accompanies.
 */
using System;

public class MiniMapReachScreenLimitEventArgs : EventArgs
{
}
