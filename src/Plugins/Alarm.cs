/*
 * Declares a handler delegate with the standard sender and event-arguments signature.
 */
using System;

namespace Plugins
{
    public delegate void AlertHandler(object sender, EventArgs e);
}
