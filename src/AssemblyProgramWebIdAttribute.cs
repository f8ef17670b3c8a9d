/*
 * Assembly-level attribute carrying an integer web program id in ProgramWebId; the parameterless
 * constructor stores 0.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class AssemblyProgramWebIdAttribute : Attribute
{
    public int ProgramWebId;

    public AssemblyProgramWebIdAttribute() : this(0)
    {
    }

    public AssemblyProgramWebIdAttribute(int ProgramWebId)
    {
        this.ProgramWebId = ProgramWebId;
    }
}
