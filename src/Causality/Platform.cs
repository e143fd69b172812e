/*
 * Target platforms: web, mobile, and desktop builds.
 */
using UnityEngine;

namespace Causality
{
    public enum Platform
    {
        Web,
        Mobile,
        Desktop
    }
}
