/*
 * Names the two kinds of assembly object that a delete can remove.
 */
namespace Kompas.Mcp.Core.Assemblies;

public enum AssemblyDeleteTarget { Component, Mate }
