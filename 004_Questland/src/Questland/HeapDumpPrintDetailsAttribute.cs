/*
 * Empty marker attribute; with no AttributeUsage it may be placed on any kind of element.
 */
using System;

namespace Questland
{
    public class HeapDumpPrintDetailsAttribute : Attribute
    {
    }
}
