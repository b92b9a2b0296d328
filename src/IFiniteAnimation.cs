/*
 * Extends IAnimation with a Duration for animations that run for a known time span.
 */
using System;

namespace CalroVio.NewPages
{
    public interface IFiniteAnimation : IAnimation
    {
        TimeSpan Duration { get; }
    }
}
