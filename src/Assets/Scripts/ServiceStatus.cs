/*
 * Serializable service status: an availability string plus title and description string lists.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class ServiceStatus
{
        public string serviceAvailable;
        public List<string> title;
        public List<string> description;
}
