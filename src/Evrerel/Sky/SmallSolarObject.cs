/*
 * Base for small solar objects built from orbital element records. It copies id, type, name, model
 * kind, albedo and radius scale from the record, and marks the object selectable. Its search terms
 * gain the localized, lower-cased type identifier.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Evrerel.Sky {
public class SmallSolarObject : SolarObject {
    public SmallSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject)
        : base(elliptical.id,
            elliptical.type,
            elliptical.name,
            baseObject,
            false) {
        IsSelectable = true;
        ObjectModelType = (ModelType) elliptical.hasModel;
        Albedo = elliptical.albedo;
        _fakeRadiusScale = elliptical.fakeRadiusScale;
    }

    public override string GetFiguresKind() {
        return "sso";
    }

    public override IList<string> Search {
        get {
            // The check runs before base.Search is read, so the type term is appended only on a
            // call that finds search still null.
            if (search == null) {
                base.Search.Add(Localization.Localize(TypeIdentifier.ToLower()));
            }

            return base.Search;
        }
    }
}
}
