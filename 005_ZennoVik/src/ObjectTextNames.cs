// The game's files name the ObjectText document model by its older names; these are the same types under the
// names that Halfling.ObjectText gives them now (INode is IOTNode, Group is OTGroupNode, ...).
global using INode = Halfling.ObjectText.IOTNode;
global using Group = Halfling.ObjectText.OTGroupNode;
global using Field = Halfling.ObjectText.OTFieldNode;
global using ChildCollection = Halfling.ObjectText.OTGroupedChildren;
global using ObjectTextFile = Halfling.ObjectText.OTFile;
global using Formatters = Halfling.ObjectText.OTFormatters;
