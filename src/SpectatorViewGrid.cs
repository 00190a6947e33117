using Echo;
using Echo.Networking;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assigns joining trainees to the first free grid cell and keeps a count of occupied cells against
/// a licensed limit.
/// </summary>
public class SpectatorViewGrid : MonoBehaviour
{
    [SerializeField] private List<SpectatorView> spectatorViewsInGrid = new List<SpectatorView>();
    [SerializeField] private SpectatorView maximizedSpectatorView;

    public event Action<int> SpectatorSelected;
    
    private int activeViewCount;
    
    private void OnEnable()
    {
        EchoGuide.spectating.FocusedClientChanged += OnFocusedClientChanged;
        EchoGuide.spectating.OnSpectatorRemoval += OnSpectatorRemoval;
        EchoGuide.spectating.OnSpectatorAdded += OnSpectatorAdded;
        
        ClearGrid();
    }

    private void OnDisable()
    {
        EchoGuide.spectating.FocusedClientChanged -= OnFocusedClientChanged;
        EchoGuide.spectating.OnSpectatorRemoval -= OnSpectatorRemoval;
        EchoGuide.spectating.OnSpectatorAdded -= OnSpectatorAdded;
    }

    public RawImage GetRenderImageOfMaximizedSpectatorView()
    {
        return maximizedSpectatorView.playerCameraTexture;
    }

    public List<RawImage> GetRenderImagesOfOccupiedSpectatorViews()
    {
        List<RawImage> returnedSpectatorImages = new List<RawImage>();

        foreach (SpectatorView spectatorView in spectatorViewsInGrid)
        {
            if (!spectatorView.IsCleared)
            {
                returnedSpectatorImages.Add(spectatorView.playerCameraTexture);
            }
        }
        
        return returnedSpectatorImages;
    }

    public SpectatorView GetViewAt(int index)
    {
        return spectatorViewsInGrid[index];
    }

    public SpectatorView GetActorView(int actorNumber)
    {
        foreach (SpectatorView view in spectatorViewsInGrid)
        {
            if (view.ActorNumber == actorNumber)
            {
                return view;
            }
        }

        return null;
    }

    public SpectatorView GetFirstOccupiedView()
    {
        foreach (SpectatorView view in spectatorViewsInGrid)
        {
            if (!view.IsCleared)
            {
                return view;
            }
        }

        return null;
    }

    public void SetSelectedSpectatorView(int actorNumber)
    {
        foreach (SpectatorView view in spectatorViewsInGrid)
        {
            var isSelected = view.ActorNumber == actorNumber;
            view.SetSelectedState(isSelected);
        }
    }

    private void OnSpectatorAdded(SpectatorClient spectatorClient)
    {
        // The limit comes from a license field and falls back to 7 when that field is missing or
        // not an integer.
        if (!int.TryParse(EchoGuide.licensing.GetCustomFieldValue("Concurrent Explore"), out int maxViews))
        {
            maxViews = 7;
        }
        
        // When every cell is taken, this returns Count, which is past the end of the list; the
        // index is still stored on the client.
        var viewIndex = GetAvailableGridIndex();
        spectatorClient.SetViewIndex(viewIndex);
        
        // Over the limit, the client keeps its index but gets no cell, and its removal still
        // decrements activeViewCount.
        if (activeViewCount < maxViews)
        {
            int viewNumber = ViewIndexToNumber(viewIndex);
            RenderTexture cameraTexture = spectatorClient.GetRenderTexture();
            spectatorViewsInGrid[viewIndex].SetPlayer(viewNumber, spectatorClient, cameraTexture);
            ++activeViewCount;
        }
    }

    private void OnSpectatorRemoval(SpectatorClient spectatorClient)
    {
        var viewIndex = spectatorClient.ViewIndex;
        spectatorViewsInGrid[viewIndex].ClearPlayer();
        --activeViewCount;
    }

    private void OnFocusedClientChanged(int actorNumber)
    {
        // -1 means no client is focused, and the maximized view is left unchanged.
        if (actorNumber == -1)
        {
            return;
        }
        
        var spectatorView = GetActorView(actorNumber);
        // GetActorView returns null for an actor with no cell, so this assumes the focused actor
        // is already shown in the grid.
        maximizedSpectatorView.SetPlayer(spectatorView.ViewNumber, spectatorView.Client, (RenderTexture)spectatorView.playerCameraTexture.texture);
    }

    private void ClearGrid()
    {
        foreach (SpectatorView view in spectatorViewsInGrid)
        {
            view.ClearPlayer();
        }

        maximizedSpectatorView.gameObject.SetActive(false);
    }

    private int GetAvailableGridIndex()
    {
        for (int i = 0; i < spectatorViewsInGrid.Count; i++)
        {
            if (spectatorViewsInGrid[i].IsCleared)
            {
                return i;
            }
        }
        // Count is a sentinel meaning no free cell, not a valid index.
        return spectatorViewsInGrid.Count;
    }
    
    public void SelectSpectatorView(int viewNumber)
    {
        var viewIndex = ViewNumberToIndex(viewNumber);
        var view = GetViewAt(viewIndex);
        int actorNumber = view.ActorNumber;
        SetSelectedSpectatorView(actorNumber);
        SpectatorSelected?.Invoke(viewNumber);
    }

    /// <summary>
    /// View numbers shown to the user are 1-based, and grid indices are 0-based; number 3 is index
    /// 2.
    /// </summary>
    public int ViewNumberToIndex(int number)
    {
        return number - 1;
    }

    public int ViewIndexToNumber(int index)
    {
        return index + 1;
    }
}
