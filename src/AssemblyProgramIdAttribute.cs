/*
 * Assembly-level attribute carrying an integer program id in ProgramId; the parameterless
 * constructor stores 0.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
public sealed class AssemblyProgramIdAttribute : Attribute
{
    public int ProgramId;

    public AssemblyProgramIdAttribute() : this(0)
    {
    }

    public AssemblyProgramIdAttribute(int ProgramId)
    {
        this.ProgramId = ProgramId;
    }
}
