/*
 * Slows rigidbodies that enter an effector's trigger by swapping in the effector's drag values,
 * and restores their originals when they leave, are undone, or the trigger is disabled. When an
 * entity with both AreaEffectorComponent and StageToggle is added, it gets a set of subscriptions.
 * The toggle shows or hides the effector, trigger enter and exit feed TryAddBody and
 * TryRemoveBody, and an optional interactable switches cached bodies between their own drag and
 * the effector's. Original values live in one CachedValues dictionary shared by every effector the
 * system handles. Bodies left unselected are frozen kinematic after kinematicTimer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using AlphaECS;
using AlphaECS.Unity;

using UniRx;
using UniRx.Triggers;

using DG.Tweening;

public class AreaEffectorSystem : SystemBehaviour
{
	/// <summary>
	/// Entities that carry both an AreaEffectorComponent and a StageToggle; created in Initialize.
	/// </summary>
	IGroup AreaEffectors;
	
	/// <summary>
	/// Original drag at index 0 and angular drag at index 1 for each body currently affected; the
	/// keys also serve as the set of bodies inside any effector.
	/// </summary>
	Dictionary< Rigidbody, List< float > >	CachedValues	= new Dictionary< Rigidbody, List< float > >( );
	/// <summary>
	/// Delay before affected bodies are made kinematic.
	/// </summary>
	TimeSpan								kinematicTimer	= TimeSpan.FromSeconds( 1f );
	
	public override void Initialize ( IEventSystem eventSystem , IPoolManager poolManager , GroupFactory groupFactory )
	{
		base.Initialize ( eventSystem , poolManager , groupFactory );
		
		AreaEffectors	= CreateGroup( typeof( AreaEffectorComponent ) , typeof( StageToggle ) );
	}
	
	public override void OnEnable ( )
	{
		base.OnEnable ( );
		
		AreaEffectors.OnAdd( ).Subscribe( entity =>
		{
			AreaEffectorComponent	areaEffector	= entity.GetComponent< AreaEffectorComponent >( );
			StageToggle				stageToggle		= entity.GetComponent< StageToggle >( );
			
			// Toggling the stage shows or hides the effector object, and TryAddBody ignores
			// triggers while that object is inactive.
			stageToggle
				.isOn
				.DistinctUntilChanged( )
				.Subscribe( isOn =>
					{
						areaEffector.gameObject.SetActive( isOn );
					} ).AddTo( Disposer ).AddTo( stageToggle.Disposer );
			
			InteractableComponent	interactableArea	= areaEffector.InteractableArea;
			// Pending freeze timer, captured per entity so the next selection change can cancel
			// it.
			IDisposable				kinematicSequence	= null;
			
			if( interactableArea != null )
			{
				DragTapComponent	dragTap	= areaEffector.InteractableArea.GetComponent< DragTapComponent >( );
				
				interactableArea
					.IsSelected
					.DistinctUntilChanged( )
					.Subscribe( isSelected =>
					{
						// Cancels a freeze that is still waiting, so a quick deselect-then-select
						// doesn't freeze bodies afterwards.
						if( kinematicSequence != null )
						{
							kinematicSequence.Dispose( );
						}
						
						if( isSelected )
						{
							// While the area is selected, every cached body gets its original drag
							// back and becomes non-kinematic, except the body the drag-tap
							// currently targets, which stays kinematic.
							foreach( KeyValuePair< Rigidbody , List< float > > keyValue in CachedValues )
							{
								bool	isKinematic	= false;
								if( dragTap != null && dragTap.Target.Value != null && dragTap.Target.Value == keyValue.Key.transform )
									isKinematic	= true;
								
								keyValue.Key.drag			= CachedValues[ keyValue.Key ][ 0 ];
								keyValue.Key.angularDrag	= CachedValues[ keyValue.Key ][ 1 ];
								keyValue.Key.isKinematic	= isKinematic;
							}
						}
						else
						{
							// On deselect the effector's drag is reapplied, and after
							// kinematicTimer every cached body, whichever effector cached it, is
							// frozen.
							foreach( KeyValuePair< Rigidbody , List< float > > keyValue in CachedValues )
							{
								keyValue.Key.drag			= areaEffector.Drag;
								keyValue.Key.angularDrag	= areaEffector.AngularDrag;
							}
							
							kinematicSequence	=	Observable
														.Timer( kinematicTimer )
														.Subscribe( _ =>
														{
															foreach( KeyValuePair< Rigidbody , List< float > > keyValue in CachedValues )
															{
																keyValue.Key.isKinematic	= true;
															}
														} ).AddTo( Disposer );
														
						}
					} ).AddTo( Disposer ).AddTo( areaEffector.Disposer );
			}
			
			// Subscriptions are registered with both disposers, so either one can end them.
			areaEffector.TriggerArea.OnTriggerEnterAsObservable( ).Subscribe( collider =>
			{
				TryAddBody( areaEffector , collider );
			} ).AddTo( Disposer ).AddTo( areaEffector.Disposer );
			
			// Exit passes attachedRigidbody, which may be null; in that case TryRemoveBody only
			// purges destroyed bodies.
			areaEffector.TriggerArea.OnTriggerExitAsObservable( ).Subscribe( collider =>
			{
				TryRemoveBody( areaEffector , collider.attachedRigidbody );
			} ).AddTo( Disposer ).AddTo( areaEffector.Disposer );
			
			// Undoing an ingredient releases its body. Inactive effectors ignore the event, and
			// TakeWhile ends the subscription at the first event after the effector is destroyed.
			EventSystem
				.OnEvent< UndoIngredientEvent >( )
				.TakeWhile( _ => areaEffector != null )
				.Where( _ => areaEffector.gameObject.activeSelf )
				.Subscribe( e =>
				{
					if( e.Entity.HasComponent< ViewComponent >( ) )
					{
						ViewComponent	viewComponent	= e.Entity.GetComponent< ViewComponent >( );
						
						// Only the first view transform is searched, for a rigidbody on itself or
						// on a child.
						if( viewComponent.Transforms.Count == 0 )
							return;
						
						Transform	transform	= viewComponent.Transforms[ 0 ];
						
						if( transform == null )
							return;
						
						Rigidbody	rigidbody	= transform.GetComponentInChildren< Rigidbody >( );
						
						if( rigidbody == null )
							return;
						
						TryRemoveBody( areaEffector , rigidbody );
					}
				} ).AddTo( Disposer );
				
			// Disabling the trigger restores the originals of all cached bodies that still exist,
			// then empties the cache so later entries are cached afresh.
			areaEffector
				.TriggerArea
				.OnDisableAsObservable( )
				.Subscribe( _ =>
				{
					foreach( KeyValuePair< Rigidbody , List< float > > keyValue in CachedValues )
					{
						if( keyValue.Key == null ) continue;
						
						keyValue.Key.drag			= CachedValues[ keyValue.Key ][ 0 ];
						keyValue.Key.angularDrag	= CachedValues[ keyValue.Key ][ 1 ];
					}
					
					CachedValues.Clear( );
				} ).AddTo( Disposer ).AddTo( areaEffector.Disposer );
		} ).AddTo( Disposer );
	}
	
	/// <summary>
	/// Caches a body's original drag and applies the effector's drag. It does so only when the
	/// effector is active, the collider has a rigidbody, the body isn't cached yet and its layer
	/// passes the filter. Example: drag 0.5 and angular drag 0.05 under Drag 5 become 5, and
	/// TryRemoveBody later restores 0.5 and 0.05.
	/// </summary>
	void TryAddBody ( AreaEffectorComponent areaEffector , Collider collider )
	{
		if( !areaEffector.gameObject.activeSelf )
			return;
		
		Rigidbody	rigidbody	= collider.attachedRigidbody;
		
		if( rigidbody == null )
			return;
		
		// The first effector to cache a body keeps it, so re-entering never overwrites the
		// originals with effector values.
		if( CachedValues.ContainsKey( rigidbody ) )
			return;
		
		if( !areaEffector.Layers.Contains( rigidbody.gameObject.layer ) )
			return;
		
		CachedValues.Add( rigidbody , new List< float >{ rigidbody.drag , rigidbody.angularDrag } );
		
		rigidbody.drag			= areaEffector.Drag;
		rigidbody.angularDrag	= areaEffector.AngularDrag;
		
		// After the delay the body is frozen only if an interactable exists, it isn't selected,
		// and the body's collider still overlaps the trigger bounds.
		Observable
			.Timer( kinematicTimer )
			.TakeWhile( _ => areaEffector != null && areaEffector.InteractableArea != null && rigidbody != null )
			.Where( _ => !areaEffector.InteractableArea.IsSelected.Value && areaEffector.TriggerArea.bounds.Intersects( collider.bounds ) )
			.Subscribe( _ =>
			{
				rigidbody.isKinematic	= true;
			} ).AddTo( Disposer ).AddTo( areaEffector.Disposer );
			
		// A destroyed body is handed to TryRemoveBody so the cache doesn't keep its entry.
		rigidbody
			.OnDestroyAsObservable( )
			.Subscribe( _ =>
			{
				TryRemoveBody( areaEffector , rigidbody );
			} ).AddTo( Disposer ).AddTo( areaEffector.Disposer );
	}
	/// <summary>
	/// Restores a body's cached drag values and forgets the body. With a null body it instead
	/// removes every entry whose key is a destroyed object.
	/// </summary>
	void TryRemoveBody ( AreaEffectorComponent areaEffector , Rigidbody attachedRigidbody )
	{
		if( attachedRigidbody == null )
		{
			// Walks from the last entry down, removing keys that compare equal to null.
			for( int index = CachedValues.Count - 1; index >= 0; index-- )
			{
				KeyValuePair< Rigidbody , List< float > >	kvPair	= CachedValues.ElementAt( index );
				
				if( kvPair.Key == null )
				{
					CachedValues.Remove( CachedValues.ElementAt( index ).Key );
				}
			}
			
			return;
		}
		
		// Bodies that were never cached, for example because the layer filter rejected them, are
		// left as they are.
		if( !CachedValues.ContainsKey( attachedRigidbody ) )
			return;
		
		attachedRigidbody.drag			= CachedValues[ attachedRigidbody ][ 0 ];
		attachedRigidbody.angularDrag	= CachedValues[ attachedRigidbody ][ 1 ];
		
		CachedValues.Remove( attachedRigidbody );
	}
}
