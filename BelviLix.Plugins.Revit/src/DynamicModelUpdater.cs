/*
 * Collects Revit elements as they are added to a document. Register registers the updater once for
 * its id, then installs a trigger that fires only when family instances of the given category are
 * added. Execute appends each added element to an in-memory list, and GetCollectedElements returns
 * the ones still valid. Register must run before anything is collected, and UnRegister removes the
 * updater by its id.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Revit
{
  public class DynamicModelUpdater : IUpdater
  {
    // Watches the application for document changes

    private readonly UpdaterId updaterId;
    private readonly List<Element> elements;

    public DynamicModelUpdater(AddInId addInId)
    {
      // A new GUID for each instance means two updater objects never share an id, so
      // IsUpdaterRegistered only stops this same instance from being registered twice.
      updaterId = new UpdaterId(addInId, Guid.NewGuid());
      elements = new List<Element>();
    }

    public void Register(Document doc, BuiltInCategory category)
    {
      using (Transaction transaction = new Transaction(doc, "Dynamic model updater registering"))
      {
        transaction.Start();
        if (!UpdaterRegistry.IsUpdaterRegistered(updaterId))
        {
          UpdaterRegistry.RegisterUpdater(this, doc);
        }
        transaction.Commit();
      }
      // This replaces all earlier triggers, so calling Register again with another category limits
      // collection to that category alone.
      AddTriggerForUpdater(doc, typeof(FamilyInstance), category);
    }

    public void UnRegister()
    {
      UpdaterRegistry.UnregisterUpdater(updaterId);
    }

    public List<Element> GetCollectedElements()
    {
      // Deleted elements stay in the list but fail IsValidObject, so they are filtered out here
      // instead of being removed.
      return elements.Where(element => element.IsValidObject).ToList();
    }

    public void AddTriggerForUpdater(Document doc, Type type, BuiltInCategory category)
    {
      // First remove existing triggers
      UpdaterRegistry.RemoveAllTriggers(updaterId);

      // Add new ones
      var instanceFilter = new ElementClassFilter(type);
      var categoryFilter = new ElementCategoryFilter(category);
      var filter = new LogicalAndFilter(instanceFilter, categoryFilter);

      // Note that this updater is triggered for Element Addition only
      UpdaterRegistry.AddTrigger(updaterId, doc, filter, Element.GetChangeTypeElementAddition());
    }

    public void Execute(UpdaterData data)
    {
      Document doc = data.GetDocument();
      foreach (ElementId addedElemId in data.GetAddedElementIds())
      {
        elements.Add(doc.GetElement(addedElemId));
      }
    }

    // Returns the UpdaterId that was created in the constructor of the current updater.
    public UpdaterId GetUpdaterId()
    {
      return this.updaterId;
    }

    public ChangePriority GetChangePriority()
    {
      return ChangePriority.FloorsRoofsStructuralWalls;
    }

    public string GetUpdaterName()
    {
      return "BelviLix Connect Dynamic Model Updater";
    }

    public string GetAdditionalInformation()
    {
      return "Collects the installed elements (family instances) according to filter definition";
    }
  }
}
