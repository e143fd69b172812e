/*
 * Declares an empty class named File under LegacySystem.IO.
 */
using System.IO;
using Causality.IO;

namespace LegacySystem.IO
{
    public class File
    {
    }
}
