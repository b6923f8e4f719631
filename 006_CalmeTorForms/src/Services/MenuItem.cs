/*
 * Pairs a display name with an Action, both fixed at construction and read-only.
 */
using System;

namespace CalmeTor.Forms.Services
{
    public class MenuItem
    {
        public MenuItem(string name, Action action)
        {
            Name = name;
            Action = action;
        }

        public string Name { get; }

        public Action Action { get; }
    }
}
