/*
 * Collects a scanner's events from .plg files, keeps those whose ids appear in an EventIdTable,
 * and maps each event id to a project id. The constructor loads events before reading the INI
 * mapping, because mapping entries are read only for events already in the list. A project id
 * comes from the mapping table when present, otherwise from the event's own default. SetProject
 * changes mappings, and Save writes them back under the driver's section.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
namespace DocumentCapture
{
	internal class DeviceEventManager
	{
		private const string DocumentCaptureEvent = "DCEX.";
		/// <summary>
		/// Maps event id to project id. It holds only explicit mappings, read from the INI file or
		/// set by SetProject, so ids absent here fall back to EventInfo.DefaultProjectId.
		/// </summary>
		private Dictionary<int, int> eventMappingTable = new Dictionary<int, int>();
		private List<EventInfo> eventInfoList = new List<EventInfo>();
		private readonly string deviceDriverName;
		public int EventCount
		{
			get
			{
				return this.eventInfoList.Count;
			}
		}
		public IEnumerable<EventInfo> Events
		{
			get
			{
                foreach (EventInfo current in this.eventInfoList)
                {
                    yield return current;
                }
			}
		}
		public DeviceEventManager(EventIdTable idTable, string driverName, ScannerEventType eventType, int modelId)
		{
			if (idTable == null)
			{
				throw new ArgumentNullException("idTable");
			}
			this.deviceDriverName = driverName;
			this.LoadEvents(eventType, idTable, modelId);
			this.LoadEventMapping(driverName);
		}
		internal DeviceEventManager()
		{
		}
		/// <summary>
		/// Calls to this are removed from builds without DEBUG defined. It replaces both
		/// collections wholesale, so no files are loaded.
		/// </summary>
		[Conditional("DEBUG")]
		internal void TestInitialize(List<EventInfo> eventInfo, Dictionary<int, int> eventProjectMapping)
		{
			this.eventMappingTable = eventProjectMapping;
			this.eventInfoList = eventInfo;
		}
		private void LoadEventMapping(string driverName)
		{
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(SpecialPath.EventMappingFile);
			foreach (EventInfo current in this.eventInfoList)
			{
				string key = current.Id.ToString(CultureInfo.InvariantCulture);
				// A missing key yields -1, so only non-negative ids are stored. Keys use invariant
				// culture, so id 12 is always looked up as "12".
				int projectId = iniDocument.GetValueAsInt(DocumentCaptureEvent + driverName, key, -1);
				if (projectId >= 0)
				{
					this.eventMappingTable[current.Id] = projectId;
				}
			}
		}
		public int GetMappedProjectId(EventInfo ei)
		{
			if (this.eventMappingTable.ContainsKey(ei.Id))
			{
				return this.eventMappingTable[ei.Id];
			}
			return ei.DefaultProjectId;
		}
		public bool ContainsEventId(int eventId)
		{
			return this.eventInfoList.FindIndex((EventInfo ei) => eventId == ei.Id) >= 0;
		}
		/// <summary>
		/// Events not in the list and projects the event does not support are ignored without
		/// error, and any previous mapping stays in place.
		/// </summary>
		public void SetProject(EventInfo ei, ProjectInfo projectInfo)
		{
			if (!this.ContainsEventId(ei.Id))
			{
				return;
			}
			if (!ei.IsSupported(projectInfo))
			{
				return;
			}
			this.eventMappingTable[ei.Id] = projectInfo.Id;
		}
		private void LoadEvents(ScannerEventType eventType, EventIdTable table, int modelId)
		{
			this.eventInfoList.Clear();
			int[] eventIds = table.CreateTable();
			if (eventIds == null)
			{
				throw new InvalidDataException();
			}
			string[] files = Directory.GetFiles(SpecialPath.EventInfoDir, "*.plg");
			EventInfo templateEvent = null;
			for (int i = 0; i < files.Length; i++)
			{
				string filePath = files[i];
				EventInfo fileEvent = new EventInfo(filePath, modelId);
				// The default-job check sits inside the predicate, so that file is kept whenever
				// the id table has at least one entry. It then becomes the template rather than a
				// listed event.
				if (Array.FindIndex<int>(eventIds, (int n) => n == fileEvent.Id || fileEvent.Id == table.DefaultJobEventId) >= 0)
				{
					if (fileEvent.Id == table.DefaultJobEventId)
					{
						templateEvent = fileEvent;
					}
					else
					{
						this.AddEvent(fileEvent);
					}
				}
			}
			// For job scanners, every table id with no .plg file gets a copy of the template.
			// Without a default-job file, the first loaded event serves as the template.
			if (eventType == ScannerEventType.Job)
			{
				if (templateEvent == null)
				{
					templateEvent = this.eventInfoList[0];
				}
				this.BuildJobEventInfo(templateEvent, eventIds);
			}
			// Sorts ascending by id, so events loaded as 5, 2, 9 end up as 2, 5, 9.
			this.eventInfoList.Sort((EventInfo e0, EventInfo e1) => (e0.Id != e1.Id) ? ((e0.Id < e1.Id) ? -1 : 1) : 0);
		}
		private void BuildJobEventInfo(EventInfo templateEvent, int[] eventIdTable)
		{
			for (int i = 0; i < eventIdTable.Length; i++)
			{
				int eventId = eventIdTable[i];
				if (this.eventInfoList.FindIndex((EventInfo ei) => ei.Id == eventId) < 0)
				{
					EventInfo ei = new EventInfo(templateEvent, eventId);
					this.AddEvent(ei);
				}
			}
		}
		private void AddEvent(EventInfo ei)
		{
			this.eventInfoList.Add(ei);
		}
		internal void Save()
		{
			string eventMappingFile = SpecialPath.EventMappingFile;
			// With no events there is nothing to map, so the INI file is left untouched.
			if (this.EventCount == 0)
			{
				return;
			}
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(eventMappingFile);
			string section = DocumentCaptureEvent + this.deviceDriverName;
			// Sets HasDCU to 1 in the section, then writes every mapping entry, including those
			// first read from the file, and saves the whole document.
			iniDocument.SetValueAsInt(section, "HasDCU", 1);
			foreach (int current in this.eventMappingTable.Keys)
			{
				iniDocument.SetValueAsInt(section, current.ToString(CultureInfo.InvariantCulture), this.eventMappingTable[current]);
			}
			iniDocument.Save(eventMappingFile);
		}
	}
}
