/*
 * Turns a list of workspace items into the set of object ids the current user may view, by passing
 * the whole list to SecurityAccess.BuildPermissionList with WorkspacePermission.View and
 * collecting each returned item's ObjectId. Null or empty input, a null permission result and any
 * exception all produce an empty set. That way a failure means no workspace tabs rather than a
 * crash during tab creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Util;

namespace WebContent.Client
{
    /// <summary>
    /// Evaluates VIEW permission for Workspace items discovered through the ExtensionDefinition generator.
    /// </summary>
    internal sealed class WorkspacePermissionEvaluator
    {
        public IReadOnlyCollection<Guid> GetViewableWorkspaceIds(IReadOnlyList<Item> workspaces)
        {
            if (workspaces == null || workspaces.Count == 0)
            {
                return Array.Empty<Guid>();
            }

            try
            {
                List<Item> permittedList = SecurityAccess.BuildPermissionList(workspaces.ToList(), WorkspacePermission.View);
                HashSet<Guid> permittedIds = new HashSet<Guid>();
                if (permittedList == null)
                {
                    // Defensive: a null permission result must never crash tab creation.
                    permittedList = new List<Item>();
                }

                // The HashSet drops duplicate ids; callers only test membership with Contains.
                foreach (Item item in permittedList)
                {
                    permittedIds.Add(item.FQID.ObjectId);
                }

                return permittedIds;
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.Log(true, nameof(WorkspacePermissionEvaluator),
                    $"Failed to evaluate workspace VIEW permission for {workspaces.Count} workspace(s). No workspace tabs will be provisioned. {ex.Message}");
                return Array.Empty<Guid>();
            }
        }
    }
}
