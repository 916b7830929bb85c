namespace Concept.Model { }
