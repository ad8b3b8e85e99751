/*
 * Works out a CollectionStatus for each collection panel item on every pass and raises ItemChanged
 * only when it differs from the item's IsAvailable value. The type text picks the check:
 * SharePoint and ViewPoint collections are looked up remotely only while their stored status is
 * Unknown, auto-discovered ones are named by the protocol in their JSON path, qeep ones are always
 * Qeep, and any other type is checked on the file system.
 */
using System;
using System.Collections;
using System.IO;
using ValvaRo.LocationsStatus.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	internal class FileWatcher : FileSystemWatcher<CollectionPanelItem>
	{
		public FileWatcher(IEnumerable items) : base(items)
		{
		}
		
		protected override void Watch(object item)
		{
			var currentItem = (CollectionPanelItem)item;
			var status = CollectionStatus.Unknown;
			// These == tests match case exactly, unlike the case-blind tests in FileLocator.
			if (currentItem.Type == CollectionType.sharepointcollection.ToString())
			{
                // A stored status other than Unknown is copied back, so the final comparison finds
                // no change and no remote call is made.
                if (currentItem.IsAvailable == CollectionStatus.Unknown)
			    {
					FileLocator.CheckSharePointCollectionStatus(currentItem.Path, out var _, out status);
                }
			    else
			    {
					status = currentItem.IsAvailable;
			    }
            }
			else if (currentItem.Type == CollectionType.viewpointcollection.ToString())
			{
                if (currentItem.IsAvailable == CollectionStatus.Unknown)
                {
					FileLocator.CheckViewPointCollectionStatus(currentItem.Path, out var _, out status);
                }
                else
                {
                    status = currentItem.IsAvailable;
                }
            }
			else if (currentItem.Type == CollectionType.autodiscovery.ToString())
			{
                var path = currentItem.Path.Trim();

                // Only a path wrapped in braces is read as JSON; {"protocol":"Teams"} gives Teams.
                // Bad JSON, no protocol or an unlisted name leaves Unknown; names match
                // case-sensitively, so ProjectWise must be spelled Projectwise.
                if (path.StartsWith("{") && path.EndsWith("}"))
                {
                    JObject v2JSON;
                    try
                    {
                        v2JSON = JObject.Parse(path);
                    }
                    catch (JsonReaderException)
                    {
                        v2JSON = new JObject();
                    }
                    var protocol = v2JSON["protocol"];

                    switch (protocol?.ToString())
                    {
                        case "SharePoint":
                            status = CollectionStatus.SharePoint;
                            break;
                        case "Teams":
                            status = CollectionStatus.Teams;
                            break;
                        case "ViewPoint":
                            status = CollectionStatus.ViewPoint;
                            break;
                        case "Synergy":
                            status = CollectionStatus.Synergy;
                            break;
                        case "Procore":
                            status = CollectionStatus.Procore;
                            break;
                        case "FileSystem":
                            status = CollectionStatus.FileSystem;
                            break;
                        case "Quatator":
                            status = CollectionStatus.Quatator;
                            break;
                        case "Huddle":
                            status = CollectionStatus.Huddle;
                            break;
                        case "OneDrive":
                            status = CollectionStatus.OneDrive;
                            break;
                        case "Projectwise":
                            status = CollectionStatus.ProjectWise;
                            break;
                    }
                }

            }
            else if (currentItem.Type == CollectionType.qeep.ToString())
            {
                status = CollectionStatus.Qeep;
            }
			else
			{
				status = FileSystem.CheckFileAvailable(currentItem.Path);
			}

			if (status != currentItem.IsAvailable)
				CollectionOnChanged(currentItem, status);
		}
	}
}
