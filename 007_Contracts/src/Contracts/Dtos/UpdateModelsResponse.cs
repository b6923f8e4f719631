/*
 * Result of model uploads: LastIndexes maps Guid keys to string values.
 */
using System;
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class UpdateModelsResponse
    {
		public Dictionary<Guid, string> LastIndexes { get; set; }
	}
}
